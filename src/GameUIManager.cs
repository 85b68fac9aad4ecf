/*
 * The game's manager. It loads the saved record, takes the config and the published tracks from
 * FirebaseHelper, keeps userData.tracks and userData.stages in index order (stage index = position,
 * numb = index + 1, a placeholder track of index 9999 last), fills the stage list, moves between
 * the menu and gameplay, and answers the rules that the other scripts read from GameConfig.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using VIEW;

public class GameUIManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; the static rule getters and SaveUserData reach the scene's manager, its config
    /// record and its saveFileName through it.
    /// </summary>
    public static GameUIManager instance;

    /// <summary>
    /// The record every script shares: LoadGameData replaces its tracks and stages lists, the rule
    /// getters read its gameConfig, and SaveUserData writes all of it.
    /// </summary>
    public static UserData userData;
    public static Track curTrack;
    public static Stage curStage;
    public static StageView curStageView;
    /// <summary>
    /// Only grows: Next raises it to the index after the finished stage, so replaying an earlier
    /// stage never lowers it.
    /// </summary>
    public static int newTrackUnlock;

    public static ToastView Toast;
    public static PopupMesBox MesBox;

    public Text status;
    public ToastView toast;
    public PopupMesBox mesBox;
    public PopupGameOver popupGameOver;
    public PopupIAP popupIAP;
    public PopupTrackEditor popupTrackEditor;
    public UIAnimation lifeCanvasMenuTop;
    public UIAnimation stagesCanvas;
    public GameObject gamePlayCanvas;
    public GameObject gameContent;
    public GameObject touchPanel;

    // The built-in tracks, shipped with the game (their MIDI and audio are read by UIManager).
    public List<Track> builtInTracks = new List<Track>();
    /// <summary>
    /// StorageHelper loads and saves under this name; an erasing load deletes persistentDataPath +
    /// "/" + this name + ".gd".
    /// </summary>
    public string saveFileName = "userdata";
    /// <summary>
    /// RewardUnlock sets curStage.unlockTemp to the current local time plus this many hours; with
    /// 1, the unlock ends an hour later.
    /// </summary>
    public float unlockTempHours = 1;

    void Awake()
    {
        instance = this;
        // Static copies of the toast and message box, so scripts without a reference to the
        // manager can show messages.
        Toast = toast;
        MesBox = mesBox;
        // Removed again in OnDestroy, so the static event keeps no handler on a destroyed manager.
        AssetBundlesHelper.OnAssetDownloadProgress += OnAssetDownloadProgress;
    }

    // The gameplay HUD shows only with the game content, so a load that rolls back hides it too.
    void LateUpdate()
    {
        if (gamePlayCanvas.activeSelf && !gameContent.activeSelf)
        {
            gamePlayCanvas.SetActive(false);
        }
    }

    void OnDestroy()
    {
        AssetBundlesHelper.OnAssetDownloadProgress -= OnAssetDownloadProgress;
    }

    void Start()
    {
        StartCoroutine(LoadGameData(false));
    }

    IEnumerator LoadGameData(bool erase)
    {
        if (erase)
        {
            File.Delete(Application.persistentDataPath + "/" + saveFileName + ".gd");
        }
        // The saved file is read at the first load and after erasing; a reload keeps the record in memory.
        if (erase || userData == null)
        {
            // The `as` cast turns a record of another type into null, so both a missing and an
            // unusable record start a fresh UserData.
            userData = StorageHelper.LoadData<UserData>(saveFileName) as UserData ?? new UserData();
        }

        // FirebaseHelper initializes in its Start, which may run after this one.
        yield return null;
        List<Track> online = null;
        // If FirebaseHelper is not ready yet, online stays null, the saved gameConfig is kept, and
        // only the built-in tracks are listed.
        if (FirebaseHelper.status == FirebaseStatus.Initialized)
        {
            yield return FirebaseHelper.GetGameConfig((config, result) =>
            {
                if (config != null)
                {
                    // A null config keeps the one from the saved record, so the rules go on
                    // reading the last values received.
                    userData.gameConfig = config;
                }
            });
            yield return FirebaseHelper.GetGameContents((tracks, result) => online = tracks, FirebaseHelper.instance.gameContent);
        }

        var isAdmin = FacebookHelper.instance != null && FacebookHelper.instance.isAdmin;
        var all = new List<Track>(builtInTracks);
        foreach (var track in online ?? new List<Track>())
        {
            // Tracks without an id are skipped, unpublished ones pass only for an admin, and an id
            // already in the list is dropped, so built-in tracks win over online ones with the
            // same id.
            if (!string.IsNullOrEmpty(track.id) && (track.isPublished || isAdmin) && !all.Any(x => x.id == track.id))
            {
                // The cache file names that GetContent uses: id "abc" gives "abc.audio" and
                // "abc.midi".
                track.source = GetAssetName<AudioClip>(track);
                track.note = GetAssetName<byte[]>(track);
                all.Add(track);
            }
        }
        all = all.OrderBy(x => x.index).ToList();
        // Appended after the sort, so it stays last whatever indexes the other tracks have.
        all.Add(new Track());

        var stages = new List<Stage>();
        for (int i = 0; i < all.Count; i++)
        {
            // A saved stage is matched by track id, so its score, rank and unlock follow the track
            // when it moves; index and numb come from the new position, e.g. third in the list
            // gives 2 and 3. Saved stages whose track is gone are not kept.
            var stage = userData.stages.FirstOrDefault(x => x.id == all[i].id) ?? new Stage() { id = all[i].id };
            stage.index = i;
            stage.numb = i + 1;
            stages.Add(stage);
        }
        userData.tracks = all;
        // Both lists are replaced together, so stages[i] always belongs to tracks[i].
        userData.stages = stages;

        var appId = userData.gameConfig.appIdAndroid;
        // The new-version box shows only when the config names an Android app id that differs from
        // GameHelper's.
        if (!string.IsNullOrEmpty(appId) && GameHelper.instance != null && appId != GameHelper.instance.androidAppId)
        {
            MesBox.ShowNewVersion(appId);
        }

        status.text = string.Empty;
        LifeCountdownHelper.instance.UpdateLifeText();
        StageListView.instance.FillData(true);
    }

    #region Rules

    public static int GetMaxLife() { return userData.gameConfig.lifeMax; }

    public static int GetTimePerLife() { return userData.gameConfig.lifeBySeconds; }

    public static int GetHoursInfinityLife() { return userData.gameConfig.lifeInfinityInHour; }

    public static int GetBonusLifeEachAds() { return userData.gameConfig.lifeEachWatchAds; }

    public static int GetMaxDieCountToRate() { return userData.gameConfig.countDieToRate; }

    public static int GetMaxDieCountToShowAds() { return userData.gameConfig.countDieToShowAds; }

    public static int GetMaxRebornCountToShowAds() { return userData.gameConfig.countRebornToShowAds; }

    public static int GetRankToUnlockNewStage() { return userData.gameConfig.starToUnlockNewStage; }

    public static int GetMapOffsetAppear() { return userData.gameConfig.mapOffsetAppear; }

    public static int GetMinSavePoint() { return userData.gameConfig.pointSaveDafault; }

    public static int GetMaxSavePoint() { return userData.gameConfig.pointSave.Max(); }

    // The score of the closest bonus range that the distance to the turn falls in, else 0 (a miss).
    public static int GetBonusByRange(float distance)
    {
        // With ranges 0.5 (score 3) and 1.0 (score 1): distance 0.3 fits both and the smaller
        // wins, giving 3; 0.7 gives 1; 1.2 fits none and gives 0.
        var bonus = userData.gameConfig.pointBonus.Where(x => distance <= x.range).OrderBy(x => x.range).FirstOrDefault();
        return bonus != null ? bonus.score : 0;
    }

    public static int GetStarByProcess(float process)
    {
        // Counts the thresholds reached: with pointStar {30, 60, 90}, process 75 gives 2 stars.
        return userData.gameConfig.pointStar.Count(x => process >= x);
    }

    // The last save point reached, as the fraction of the song that MapRegenaration.GetStart takes.
    public static float GetSavePointByProcess(float process)
    {
        // Values are percents: with pointSave {25, 50, 75}, process 60 gives 0.5; below 25,
        // DefaultIfEmpty gives 0, the start of the song.
        return userData.gameConfig.pointSave.Where(x => process >= x).DefaultIfEmpty(0).Max() * 0.01f;
    }

    public static Stage CheckTrackUnlock(Stage stage)
    {
        var saved = userData.stages.FirstOrDefault(x => x.id == stage.id) ?? stage;
        // The stage before is found by position in userData.stages, so index 0 is never unlocked
        // here. The change stays in memory until SaveUserData writes the record.
        if (saved.unlock == 0 && saved.index > 0 && userData.stages[saved.index - 1].rank >= GetRankToUnlockNewStage())
        {
            saved.unlock = 1;
        }
        return saved;
    }

    public static string GetAssetName<T>(Track track)
    {
        // Any type other than AudioClip, byte[] included, gets ".midi".
        return track.id + (typeof(T) == typeof(AudioClip) ? ".audio" : ".midi");
    }

    public static void SaveUserData(int score, int perfect, int rank, int process, bool isOverride)
    {
        if (curStage != null)
        {
            // Without isOverride each value keeps its own maximum, so best score and best rank may
            // come from different runs: saved 120/rank 2 plus new 100/rank 3 gives 120 and 3. The
            // record is written even with no current stage.
            curStage.bestScore = isOverride ? score : Mathf.Max(curStage.bestScore, score);
            curStage.perfect = isOverride ? perfect : Mathf.Max(curStage.perfect, perfect);
            curStage.rank = isOverride ? rank : Mathf.Max(curStage.rank, rank);
            curStage.process = isOverride ? process : Mathf.Max(curStage.process, process);
        }
        StorageHelper.SaveData<UserData>(instance.saveFileName, userData);
    }

    #endregion

    #region Flow

    public void ResetGameData(bool eraseRecord)
    {
        // eraseRecord true deletes the save file and starts a new record; false keeps the record
        // in memory and only reloads config and tracks.
        StartCoroutine(LoadGameData(eraseRecord));
    }

    public IEnumerator GetContent<T>(Track track, Action<object, int> result, bool isCache, float startProcess, float endProcess)
    {
        var fileName = GetAssetName<T>(track);
        if (!isCache)
        {
            // Deleting the cached file first makes DoGetContent fetch the url again.
            AssetBundlesHelper.instance.Delete(fileName);
        }
        var url = typeof(T) == typeof(AudioClip) ? track.urlAudio : track.urlMidi;
        yield return AssetBundlesHelper.instance.DoGetContent<T>(url, fileName, result, startProcess, endProcess);
    }

    // Draws a download or loading step on the current card's bar, never moving it back.
    public void OnAssetDownloadProgress(string title, float process, float startProcess, float endProcess)
    {
        if (curStageView != null)
        {
            // The step's progress is mapped into its slice of the bar: slice 0.5–1.0 at 0.4 gives
            // 0.7; a bar already at 0.8 stays there and the status reads "80%".
            var fill = Mathf.Lerp(startProcess, endProcess, process);
            curStageView.imageLoad.fillAmount = Mathf.Max(curStageView.imageLoad.fillAmount, fill);
            status.text = title + " " + (curStageView.imageLoad.fillAmount * 100).ToString("0") + "%";
        }
    }

    public void GoToGamePlay()
    {
        gamePlayCanvas.SetActive(true);
        // The content must be active with the canvas, else LateUpdate hides the canvas again.
        gameContent.SetActive(true);
        touchPanel.SetActive(true);
    }

    public void GameResume()
    {
        lifeCanvasMenuTop.Hide();
        touchPanel.SetActive(true);
    }

    public void BackToMenu()
    {
        popupGameOver.anim.Hide();
        popupGameOver.ResetRebornCount();
        MapRegenaration.instance.player.gameObject.SetActive(false);
        MapRegenaration.instance.ClearAll();
        gameContent.SetActive(false);
        touchPanel.SetActive(false);
        gamePlayCanvas.SetActive(false);
        stagesCanvas.Show();
        lifeCanvasMenuTop.Show();
        // false here where LoadGameData passes true; the list is refilled after the menu canvases
        // are shown.
        StageListView.instance.FillData(false);
    }

    public void Restart()
    {
        popupGameOver.anim.Hide();
        popupGameOver.ResetRebornCount();
        // Restart resets the reborn count and enables touch; Reborn below adds to the count and
        // disables touch.
        MapRegenaration.instance.player.EnableTouch(true);
    }

    public void Reborn()
    {
        popupGameOver.anim.Hide();
        popupGameOver.AddRebornCount();
        MapRegenaration.instance.player.EnableTouch(false);
    }

    public void Next()
    {
        newTrackUnlock = Mathf.Max(newTrackUnlock, curStage.index + 1);
        BackToMenu();
    }

    public void Share()
    {
        GameHelper.instance.ShareScreenshot();
    }

    public void RewardLifes()
    {
        LifeCountdownHelper.AddLife(GetBonusLifeEachAds());
        popupIAP.anim.Hide();
    }

    public void RewardUnlock()
    {
        // Stored in local-time ticks and kept only in memory until SaveUserData; the card is
        // redrawn to show the unlock.
        curStage.unlockTemp = DateTime.Now.AddHours(unlockTempHours).Ticks;
        curStageView.FillData();
        MesBox.anim.Hide();
    }

    public void SignIn()
    {
        FacebookHelper.instance.Login(isLoggedIn =>
        {
            // Both steps below run for a logged-in admin; the sign-in result is only logged.
            if (isLoggedIn && FacebookHelper.instance.isAdmin)
            {
                // Staff see the unpublished tracks: reload the content now the staff check has passed.
                ResetGameData(false);
            }
            if (isLoggedIn && FacebookHelper.accessToken != null)
            {
                StartCoroutine(FirebaseHelper.DoSignInWithFacebook(FacebookHelper.accessToken.TokenString, (user, result) =>
                {
                    UILogView.Log("[SignIn] " + result + " " + (user != null ? user.UserId : string.Empty));
                }));
            }
        });
    }

    public void OpenTrackEditor()
    {
        // For anyone not admin the call does nothing.
        if (FacebookHelper.instance.isAdmin)
        {
            popupTrackEditor.Show(curTrack);
        }
    }

    #endregion
}

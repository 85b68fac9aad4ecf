/*
 * Holds the serializable data shapes the game exchanges with the Firebase Realtime Database, and a
 * MonoBehaviour that sets Firebase up and wraps reads, writes and sign-in as Unity coroutines.
 * Awake stores the component in the static instance, and the static methods later read its paths,
 * url and timeOut through it, so the component must have woken first. StartInitialize moves the
 * shared static status to Initialized, and the Get, Set, Remove and Do coroutines do nothing
 * unless they find that value. Each of those coroutines starts a Firebase task, clears a captured
 * isProcess flag in the task's continuation, and polls that flag once per frame until it clears or
 * timeOut seconds pass, reporting through the callback it was given.
 */
using System.Collections;
using System.Collections.Generic;
using System;

using UnityEngine;
using DG.Tweening;

using Firebase;
using Firebase.Auth;
using Firebase.Database;
using Firebase.Unity.Editor;

/// <summary>
/// Remote settings parsed by GetGameConfig through JsonUtility, which reads and writes only public
/// fields like these; the constructor's values are what a new UserData starts with.
/// </summary>
[Serializable]
public class GameConfig
{
    //Android
    public string appIdAndroid;
    /// <summary>
    /// Time stamps are kept as strings because JsonUtility does not serialize DateTime values.
    /// </summary>
    public string lastCheck;
    public string contentUpdateTime;
    public int checkPerHour;

    public int countDieToRate;
    public int countDieToShowAds;
    public int countRebornToShowAds;

    public int pointSaveDafault;
    public int[] pointSave;
    public int[] pointStar;
    public int[] coinOnStar;

    public PointBonus[] pointBonus;

    public int lifeMax;
    public int lifeBySeconds;
    public int lifeEachWatchAds;
    public int lifeEachPurchase;
    public int lifeInfinityInHour;

    public int starToUnlockNewStage;
    public int unlockDefault;

    public bool showRemoveAdsButton;

    public int mapOffsetAppear;

    public GameConfig()
    {
        appIdAndroid = string.Empty;
        // new DateTime() is DateTime.MinValue, and ToString formats it with the current culture,
        // so the text of this default differs between device locales.
        lastCheck = new DateTime().ToString();
        contentUpdateTime = new DateTime().ToString();
        checkPerHour = 12;

        countDieToRate = 20;
        countDieToShowAds = 5;
        countRebornToShowAds = 5;

        pointSaveDafault = 40;
        // Each of these default arrays holds three entries.
        pointSave = new int[] { 0, 40, 70 };
        pointStar = new int[] { 40, 70, 100 };
        coinOnStar = new int[] { 10, 30, 50 };

        // Starts with a single PointBonus holding that class's field defaults.
        pointBonus = new PointBonus[] { new PointBonus() };

        lifeMax = 15;
        lifeBySeconds = 120;
        lifeEachWatchAds = 15;
        lifeEachPurchase = 50;
        lifeInfinityInHour = 24;

        starToUnlockNewStage = 2;
        unlockDefault = 1;
        mapOffsetAppear = 20;
    }
}

/// <summary>
/// One bonus entry; the field initializers give each new instance type 3, score 1 and range 0.35.
/// </summary>
[Serializable]
public class PointBonus
{
    public int type = 3;
    public int score = 1;
    public float range = 0.35f;
}

/// <summary>
/// Per-player save data; as a PlayerBase it also carries id, email, name, removedAds, updateTime
/// and stages, and JsonUtility includes those inherited fields when it serializes a UserData.
/// </summary>
[Serializable]
public class UserData : PlayerBase
{
    public int currentLife;
    public int currentLifeCountDown;
    public long infinityLifeCountDown;

    public int lastPlayStage;
    public bool isRated;
    public bool isSigned;
    public int[] stageUnlock;
    public int totalCoin;
    public int currCharater;

    public GameConfig gameConfig;
    public List<Track> tracks;

    /// <summary>
    /// The PlayerBase constructor runs before this body, so stages is created twice and the second
    /// empty list is the one kept.
    /// </summary>
    public UserData()
    {
        gameConfig = new GameConfig();
        // Reads lifeMax from the config built on the line above, so a new player starts with 15
        // lives; replacing gameConfig later does not change currentLife.
        currentLife = gameConfig.lifeMax;
        stages = new List<Stage>();
        tracks = new List<Track>();
    }
}

/// <summary>
/// Fields UserData inherits; updateTime gets the same culture-formatted DateTime.MinValue text used
/// in GameConfig.
/// </summary>
[Serializable]
public class PlayerBase
{
    public string id;
    public string email;
    public string name;
    public bool removedAds;
    public string updateTime;
    public List<Stage> stages;

    public PlayerBase()
    {
        updateTime = new DateTime().ToString();
        stages = new List<Stage>();
    }
}

/// <summary>
/// One stage's record, held in PlayerBase.stages; it has no constructor, so every field starts at
/// zero or null.
/// </summary>
[Serializable]
public class Stage
{
    public int index;
    public int numb;
    public string id;
    public int perfect;
    public int process;
    public int rank;
    public long totalPlay;
    public float totalTime;
    public int unlock;
    public long unlockTemp;
    public int bestScore;
}

/// <summary>
/// Wraps a list of tracks in an object; JsonUtility cannot parse a bare JSON array at the top
/// level, so a list has to sit inside an object like this.
/// </summary>
[Serializable]
public class GameContentData
{
    public List<Track> data;
}

/// <summary>
/// A track with four text fields beyond TrackBase; TrackBase(Track) copies only the base fields, so
/// these four are left out of what SetGameContent writes.
/// </summary>
[Serializable]
public class Track : TrackBase
{
    public string artist;
    public string source;
    public string note;
    public string sourceUrl;
}

/// <summary>
/// Track fields shared by Track; both constructors start from index 9999, an empty id, the name
/// "coming soon...", speed 0.135, smoothCam 5 and four zoomCam values.
/// </summary>
[Serializable]
public class TrackBase
{
    public int index;
    public string id;
    public string name;
    public string urlAudio;
    public string urlMidi;

    public bool isPublished;
    public float speed;

    public int smoothCam;
    public float[] zoomCam;

    public string updateTime;

    public TrackBase()
    {
        index = 9999;
        id = string.Empty;
        name = "coming soon...";
        speed = 0.135f;

        smoothCam = 5;
        zoomCam = new float[] { 8, 7.5f, 8.5f, 9 };

        updateTime = new DateTime().ToString();
    }

    /// <summary>
    /// Builds the base-only copy that SetGameContent serializes: defaults first, then each base
    /// field overwritten from track, so the defaults only remain where track holds them too. A null
    /// track throws at the first read of track.index.
    /// </summary>
    public TrackBase(Track track)
    {
        index = 9999;
        id = string.Empty;
        name = "coming soon...";
        speed = 0.135f;

        smoothCam = 5;
        zoomCam = new float[] { 8, 7.5f, 8.5f, 9 };

        updateTime = new DateTime().ToString();

        index = track.index;
        id = track.id;
        name = track.name;
        urlAudio = track.urlAudio;
        urlMidi = track.urlMidi;
        isPublished = track.isPublished;
        speed = track.speed;

        smoothCam = track.smoothCam;
        // Copies the array reference, not its elements, so this object and track share one zoomCam
        // array.
        zoomCam = track.zoomCam;

        updateTime = track.updateTime;
    }
}

/// <summary>
/// Bridge to Firebase: the settings are public fields Unity serializes on the component, while the
/// shared state and all operations are static.
/// </summary>
public class FirebaseHelper : MonoBehaviour
{
    /// <summary>
    /// Passed to SetEditorDatabaseUrl in Initialize, unless the app's options carry their own url,
    /// which then takes its place.
    /// </summary>
    public string url;
    public bool initializeAtStart;

    /// <summary>
    /// Database paths: gameConfig is read by GetGameConfig, and gameContent is the parent node that
    /// SetGameContent and RemoveGameContent address by track id; GetGameContents takes its path as
    /// an argument instead.
    /// </summary>
    public string gameConfig = "config";
    public string gameContentDefault = "contents";
    public string gameContent = "contents_v4";
    public string gameContentTest = "contents_test";
    public string gameUsers = "users";

    /// <summary>
    /// Seconds each coroutine waits for its task, summed from Time.deltaTime; at 60 frames per
    /// second the default 10 is about 600 frames.
    /// </summary>
    public float timeOut = 10;

    /// <summary>
    /// Set in Awake; Initialize and the coroutines dereference it for url, paths and timeOut, so
    /// they throw if no component has woken.
    /// </summary>
    public static FirebaseHelper instance { get; set; }
    private static FirebaseApp firebaseApp { get; set; }
    private static FirebaseAuth firebaseAuth { get; set; }
    private static FirebaseUser firebaseUser { get; set; }

    /// <summary>
    /// Shared progress value: StartInitialize and Initialize set Conecting, Initializing and
    /// Initialized, or IsFaulted if dependencies stay unavailable; the data and Do coroutines check
    /// for Initialized.
    /// </summary>
    public static FirebaseStatus status { get; set; }

    /// <summary>
    /// Awake runs before this component's Start, so instance is set by the time Start may call
    /// StartInitialize, whose Initialize step reads instance.url.
    /// </summary>
    void Awake()
    {
        try
        {
            instance = this;
        }
        catch (Exception ex)
        {
            UILogView.LogError("[FirebaseHelper] Exception: " + ex.Message);
        }
    }

    void Start()
    {
        try
        {
            // With initializeAtStart off, some other caller must invoke StartInitialize before any
            // coroutine here can do work.
            if(initializeAtStart)
            {
                StartInitialize();
            }
        }
        catch (Exception ex)
        {
            UILogView.Log("FirebaseHelper: " + ex.Message);
        }
    }

    /// <summary>
    /// Checks Firebase's platform dependencies synchronously; when they are available it
    /// initializes at once, otherwise it asks Firebase to fix them and checks again in the
    /// continuation.
    /// </summary>
    public static void StartInitialize()
    {
        try
        {
            status = FirebaseStatus.Conecting;
            UILogView.Log("[Firebase] Initialize " + status);

            var dependencystatus = FirebaseApp.CheckDependencies();
            if (dependencystatus != DependencyStatus.Available)
            {
                // Runs after the fix attempt; status stays Conecting until then, so coroutines
                // started meanwhile end without doing anything.
                FirebaseApp.FixDependenciesAsync().ContinueWith(task =>
                {
                    dependencystatus = FirebaseApp.CheckDependencies();
                    if (dependencystatus == DependencyStatus.Available)
                    {
                        Initialize();
                    }
                    else
                    {
                        // Leaves status at IsFaulted, so later Get, Set, Remove and Do coroutines
                        // skip their work and never call their callbacks.
                        status = FirebaseStatus.IsFaulted;
                        GameUIManager.Toast.ShowWaring("Google Play services are needed for the game works correctly.");
                        UILogView.LogError("[Firebase] Initialize: " + dependencystatus);
                    }
                });
            }
            else
            {
                Initialize();
            }
        }
        catch (Exception ex)
        {
            UILogView.LogError("[Firebase] Initialize Exception: " + ex.Message);
        }
    }

    /// <summary>
    /// Reached from StartInitialize once dependencies report Available.
    /// </summary>
    static void Initialize()
    {
        status = FirebaseStatus.Initializing;
        firebaseApp = FirebaseApp.DefaultInstance;
        // Sets instance.url first and then replaces it with the options' url when that is not
        // null, so the options win whenever they have one.
        firebaseApp.SetEditorDatabaseUrl(instance.url);
        if (firebaseApp.Options.DatabaseUrl != null)
            firebaseApp.SetEditorDatabaseUrl(firebaseApp.Options.DatabaseUrl);
        status = FirebaseStatus.Initialized;
        UILogView.Log("[Firebase] Initialize " + status);
    }

    /// <summary>
    /// Reads the config node once and parses its raw JSON into a GameConfig; the callback receives
    /// the object with IsCompleted, or null with IsFaulted or TimeOut. If status is not Initialized
    /// the coroutine ends at once and the callback is never invoked.
    /// </summary>
    public static IEnumerator GetGameConfig(Action<GameConfig, FirebaseStatus> result)
    {
        if (status == FirebaseStatus.Initialized)
        {
            // Captured by the continuation below; clearing it is what ends the wait loop.
            var isProcess = true;

            FirebaseDatabase.DefaultInstance
            .GetReference(instance.gameConfig)
            .GetValueAsync().ContinueWith(task =>
            {
                // Task.IsCompleted is also true for faulted and canceled tasks, so a failed read
                // enters this branch too; there task.Result throws and the catch reports null with
                // IsFaulted.
                if (task.IsCompleted)
                {
                    try
                    {
                        UILogView.Log("[GetGameConfig] IsCompleted - " + task.Result.Key);

                        // JsonUtility fills a new GameConfig from the node's raw JSON; malformed
                        // JSON throws into the catch below.
                        var data = JsonUtility.FromJson<GameConfig>(task.Result.GetRawJsonValue());
                        result(data, FirebaseStatus.IsCompleted);
                    }
                    catch (Exception ex)
                    {
                        result(null, FirebaseStatus.IsFaulted);
                        UILogView.LogError("[GetGameConfig] Exception " + ex.Message);
                    }
                }
                else
                {
                    result(null, FirebaseStatus.IsFaulted);

                    if (task.IsFaulted && task.Exception != null)
                        UILogView.LogError("[GetGameConfig] IsFaulted " + task.Exception.Message);
                    else
                        UILogView.LogError("[GetGameConfig] IsCanceled");
                }
                // Set after the callback, so the wait loop stops only once the result has been
                // delivered.
                isProcess = false;
            });

            // One iteration per frame: with timeOut 10 and frames of 0.02 seconds, the loop gives
            // up after 500 frames if the task has not finished.
            float elapsedTime = 0;
            while (elapsedTime < instance.timeOut && isProcess)
            {
                elapsedTime += Time.deltaTime;

                yield return null;
            }

            // Still set means the task did not finish within timeOut; the callback then gets null
            // with TimeOut.
            if (isProcess)
            {
                result(null, FirebaseStatus.TimeOut);
                UILogView.LogError("[GetGameConfig] TimeOut " + elapsedTime.ToString("0.0"));
            }
        }
    }

    /// <summary>
    /// Reads every child under the given path and parses each as a Track, keeping the order in
    /// which Firebase returns them.
    /// </summary>
    public static IEnumerator GetGameContents(Action<List<Track>, FirebaseStatus> result, string path)
    {
        if (status == FirebaseStatus.Initialized)
        {
            var isProcess = true;

            FirebaseDatabase.DefaultInstance
            .GetReference(path)
            .GetValueAsync().ContinueWith((task) =>
            {
                // A fresh list per read; on success the callback receives it, on failure it
                // receives null instead.
                var data = new List<Track>();
                // Needs at least one child: an empty or missing node takes the else branch and,
                // since that task is not faulted, is reported as IsCanceled with a null list.
                if (task.IsCompleted && !task.IsFaulted && !task.IsCanceled && task.Result.ChildrenCount > 0)
                {
                    UILogView.Log("[GetGameContent] IsCompleted - " + task.Result.Key);

                    foreach (var child in task.Result.Children)
                    {
                        var itemString = child.GetRawJsonValue();
                        Debug.Log(itemString);
                        // A child that fails to parse is logged and skipped while the rest are
                        // kept, so three children with one bad entry give a list of two with
                        // IsCompleted.
                        try
                        {
                            var track = JsonUtility.FromJson<Track>(itemString);
                            data.Add(track);
                        }
                        catch (Exception ex)
                        {
                            UILogView.LogError("[GetGameContents] " + path + "\n" + ex.Message);
                        }
                    }

                    result(data, FirebaseStatus.IsCompleted);
                }
                else
                {
                    if (task.IsFaulted && task.Exception != null)
                    {
                        UILogView.LogError("[GetGameContent] IsFaulted " + path + "\n" + task.Exception.Message);
                        result(null, FirebaseStatus.IsFaulted);
                    }
                    else
                    {
                        UILogView.LogError("[GetGameContent] IsCanceled " + path);
                        result(null, FirebaseStatus.IsCanceled);
                    }
                }

                isProcess = false;
            });

            float elapsedTime = 0;
            while (elapsedTime < instance.timeOut && isProcess)
            {
                Debug.LogWarning("TimeOut: " + elapsedTime.ToString("0.0"));
                elapsedTime += Time.deltaTime;

                yield return null;
            }

            // Same timeout rule as GetGameConfig: null with TimeOut.
            if (isProcess)
            {
                result(null, FirebaseStatus.TimeOut);
                UILogView.LogError("[GetGameContent] TimeOut " + elapsedTime.ToString("0.0"));
            }
        }
    }

    /// <summary>
    /// Writes the track under gameContent/&lt;track id&gt;, replacing whatever that node held; the
    /// callback gets a status and a message.
    /// </summary>
    public static IEnumerator SetGameContent(Track track, Action<FirebaseStatus, string> result)
    {
        if (status == FirebaseStatus.Initialized)
        {
            var isProcess = true;
            // Serializes a TrackBase copy rather than the Track, so artist, source, note and
            // sourceUrl are not sent.
            var trackBase = new TrackBase(track);
            var trackJson = JsonUtility.ToJson(trackBase);

            FirebaseDatabase.DefaultInstance
            .GetReference(instance.gameContent)
            .Child(track.id.ToString())
            .SetRawJsonValueAsync(trackJson).ContinueWith(task =>
            {
                if (task.IsCompleted && !task.IsFaulted && !task.IsCanceled)
                {
                    // An exception thrown by the callback itself is caught and logged here, and
                    // isProcess is still cleared below.
                    try
                    {
                        result(FirebaseStatus.IsCompleted, "Set game content completed");
                        UILogView.Log("[SetGameContent] " + task.IsCompleted);
                    }
                    catch (Exception ex)
                    {
                        UILogView.LogError("[SetGameContent] Exception " + ex.Message);
                    }
                }
                else
                {
                    // A faulted write passes the task's exception message to the callback; any
                    // other unsuccessful write is reported as IsCanceled.
                    if (task.IsFaulted && task.Exception != null)
                    {
                        result(FirebaseStatus.IsFaulted, task.Exception.Message);
                        UILogView.LogError("[SetGameContent] IsFaulted " + task.Exception.Message);
                    }
                    else
                    {
                        result(FirebaseStatus.IsCanceled, "Set game content canceled");
                        UILogView.LogError("[SetGameContent] IsCanceled");
                    }
                }

                isProcess = false;
            });

            float elapsedTime = 0;
            while (elapsedTime < instance.timeOut && isProcess)
            {
                Debug.LogWarning("TimeOut: " + elapsedTime.ToString("0.0"));
                elapsedTime += Time.deltaTime;

                yield return null;
            }

            if (isProcess)
            {
                result(FirebaseStatus.TimeOut, "Set game content time out");
                UILogView.LogError("[SetGameContent] TimeOut " + elapsedTime.ToString("0.0"));
            }
        }
    }

    /// <summary>
    /// Deletes the track's node at gameContent/&lt;track id&gt;: writing null through
    /// SetRawJsonValueAsync removes the value in the Realtime Database.
    /// </summary>
    public static IEnumerator RemoveGameContent(Track track, Action<FirebaseStatus, string> result)
    {
        if (status == FirebaseStatus.Initialized)
        {
            var isProcess = true;

            FirebaseDatabase.DefaultInstance
            .GetReference(instance.gameContent)
            .Child(track.id.ToString())
            .SetRawJsonValueAsync(null).ContinueWith(task =>
            {
                if (task.IsCompleted && !task.IsFaulted && !task.IsCanceled)
                {
                    try
                    {
                        result(FirebaseStatus.IsCompleted, "Remove game content completed");
                        UILogView.Log("[RemoveGameContent] " + task.IsCompleted);
                    }
                    catch (Exception ex)
                    {
                        UILogView.LogError("[RemoveGameContent] Exception " + ex.Message);
                    }
                }
                else
                {
                    if (task.IsFaulted && task.Exception != null)
                    {
                        result(FirebaseStatus.IsFaulted, task.Exception.Message);
                        UILogView.LogError("[RemoveGameContent] IsFaulted " + task.Exception.Message);
                    }
                    else
                    {
                        // Cancellation is passed on with the IsFaulted status; only the message
                        // tells it apart from a failure.
                        result(FirebaseStatus.IsFaulted, "Remove game content canceled");
                        UILogView.LogError("[RemoveGameContent] IsCanceled");
                    }
                }

                isProcess = false;
            });

            float elapsedTime = 0;
            while (elapsedTime < instance.timeOut && isProcess)
            {
                Debug.LogWarning("TimeOut: " + elapsedTime.ToString("0.0"));
                elapsedTime += Time.deltaTime;

                yield return null;
            }

            if (isProcess)
            {
                result(FirebaseStatus.TimeOut, "Remove game content time out");
                UILogView.LogError("[RemoveGameContent] TimeOut " + elapsedTime.ToString("0.0"));
            }
        }
    }

    /// <summary>
    /// Tries to create an account with the email and password first, and only if that yields no
    /// user signs in with the same details; the callback gets the user or null.
    /// </summary>
    public static IEnumerator SignIn(string email, string password, Action<FirebaseUser> user)
    {
        FirebaseUser result = null;
        // Yielding the nested coroutine makes this one wait until DoCreateWithEmail has finished,
        // including its timeout wait.
        yield return DoCreateWithEmail(email, password, (_user, _status) => { result = _user; });
        // Null covers every outcome without a user: existing account, failure, timeout, or status
        // not Initialized; in that last case neither attempt calls back, so the callback below
        // runs with null.
        if (result == null)
        {
            yield return DoSignInWithEmail(email, password, (_user, _status) => { result = _user; });
        }

        user(result);
    }

    /// <summary>
    /// Creates a Firebase account from email and password and passes the new user with IsCompleted,
    /// or null with IsFaulted or TimeOut.
    /// </summary>
    public static IEnumerator DoCreateWithEmail(string email, string password, Action<FirebaseUser, FirebaseStatus> result)
    {
        UILogView.Log("[DoCreateWithEmail] Connect");
        if (status == FirebaseStatus.Initialized)
        {
            var isProcess = true;

            // FirebaseAuth is fetched on first use and then shared by the sign-in methods and
            // SignOut.
            if (firebaseAuth == null)
                firebaseAuth = FirebaseAuth.DefaultInstance;

            // Covers exceptions thrown while starting the task; the callback then gets null with
            // IsFaulted, and the wait loop is skipped because isProcess is already false.
            try
            {
                firebaseAuth.CreateUserWithEmailAndPasswordAsync(email, password).ContinueWith(task =>
                {
                    try
                    {
                        // For a faulted or canceled task, reading task.Result throws, and the
                        // catch below reports null with IsFaulted.
                        if (task.IsCompleted && task.Result != null)
                        {
                            var newUser = task.Result;
                            UILogView.Log(string.Format("[DoCreateWithEmail] IsCompleted: \n UserId: ({0})\n IsEmailVerified: {1}",
                                newUser.UserId, newUser.IsEmailVerified));
                            result(newUser, FirebaseStatus.IsCompleted);
                        }
                        else
                        {
                            if (task.IsCanceled)
                            {
                                UILogView.LogError("[DoCreateWithEmail] IsCanceled");
                                result(null, FirebaseStatus.IsFaulted);
                            }
                            if (task.IsFaulted)
                            {
                                UILogView.LogError("[DoCreateWithEmail] IsFaulted: " + task.Exception);
                                result(null, FirebaseStatus.IsFaulted);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        UILogView.LogError("[DoCreateWithEmail] Exception: " + ex.Message);
                        result(null, FirebaseStatus.IsFaulted);
                    }
                    // Cleared after the try, which ends the wait loop in the coroutine.
                    isProcess = false;
                });
            }
            catch (Exception ex)
            {
                UILogView.LogError("[DoCreateWithEmail] Exception: " + ex.Message);

                result(null, FirebaseStatus.IsFaulted);
                isProcess = false;
            }

            float elapsedTime = 0;
            while (elapsedTime < instance.timeOut && isProcess)
            {
                Debug.LogWarning("TimeOut: " + elapsedTime.ToString("0.0"));
                elapsedTime += Time.deltaTime;

                yield return null;
            }

            if (isProcess)
            {
                result(null, FirebaseStatus.TimeOut);
                UILogView.LogError("[DoCreateWithEmail] TimeOut " + elapsedTime.ToString("0.0"));
            }
        }
    }

    /// <summary>
    /// Signs in to an existing account; same result contract, timeout and lazy FirebaseAuth as
    /// DoCreateWithEmail.
    /// </summary>
    public static IEnumerator DoSignInWithEmail(string email, string password, Action<FirebaseUser, FirebaseStatus> result)
    {
        UILogView.Log("[DoSignInWithEmail] Connect");
        if (status == FirebaseStatus.Initialized)
        {
            var isProcess = true;

            if (firebaseAuth == null)
                firebaseAuth = FirebaseAuth.DefaultInstance;

            try
            {
                firebaseAuth.SignInWithEmailAndPasswordAsync(email, password).ContinueWith(task =>
                {
                    try
                    {
                        if (task.IsCompleted && task.Result != null)
                        {
                            var newUser = task.Result;
                            UILogView.Log(string.Format("[DoSignInWithEmail] IsCompleted: \n UserId: ({0})\n IsEmailVerified: {1}",
                                newUser.UserId, newUser.IsEmailVerified));
                            result(newUser, FirebaseStatus.IsCompleted);
                        }
                        else if (task.IsCanceled)
                        {
                            UILogView.LogError("[DoSignInWithEmail] IsCanceled");
                            result(null, FirebaseStatus.IsFaulted);
                        }
                        else if (task.IsFaulted)
                        {
                            UILogView.LogError("[DoSignInWithEmail] IsFaulted: " + task.Exception);
                            result(null, FirebaseStatus.IsFaulted);
                        }
                    }
                    catch (Exception ex)
                    {
                        UILogView.LogError("[DoSignInWithEmail] Exception: " + ex.Message);
                        result(null, FirebaseStatus.IsFaulted);
                    }
                    isProcess = false;
                });
            }
            catch (Exception ex)
            {
                UILogView.LogError("[DoSignInWithEmail] Exception: " + ex.Message);

                result(null, FirebaseStatus.IsFaulted);
                isProcess = false;
            }

            float elapsedTime = 0;
            while (elapsedTime < instance.timeOut && isProcess)
            {
                Debug.LogWarning("TimeOut: " + elapsedTime.ToString("0.0"));
                elapsedTime += Time.deltaTime;

                yield return null;
            }

            if (isProcess)
            {
                result(null, FirebaseStatus.TimeOut);
                UILogView.LogError("[DoSignInWithEmail] TimeOut " + elapsedTime.ToString("0.0"));
            }
        }
    }

    /// <summary>
    /// Exchanges a Facebook access token for a Firebase credential and signs in with it; results
    /// follow DoCreateWithEmail's contract.
    /// </summary>
    public static IEnumerator DoSignInWithFacebook(string accessToken, Action<FirebaseUser, FirebaseStatus> result)
    {
        UILogView.Log("[DoSignInWithFacebook] Connect");
        if (status == FirebaseStatus.Initialized)
        {
            var isProcess = true;

            try
            {
                // Built inside the try, so an exception while making the credential is reported as
                // null with IsFaulted.
                var credential =
                    FacebookAuthProvider.GetCredential(accessToken);

                if (firebaseAuth == null)
                    firebaseAuth = FirebaseAuth.DefaultInstance;

                firebaseAuth.SignInWithCredentialAsync(credential).ContinueWith(task =>
                {
                    try
                    {
                        if (task.IsCompleted && task.Result != null)
                        {
                            var newUser = task.Result;
                            UILogView.Log(string.Format("[DoSignInWithFacebook] IsCompleted: \n UserId: ({0})\n IsEmailVerified: {1}",
                                newUser.UserId, newUser.IsEmailVerified));
                            result(newUser, FirebaseStatus.IsCompleted);
                        }
                        else
                        {
                            if (task.IsCanceled)
                            {
                                UILogView.LogError("[DoSignInWithFacebook] IsCanceled");
                                result(null, FirebaseStatus.IsFaulted);
                            }
                            if (task.IsFaulted)
                            {
                                UILogView.LogError("[DoSignInWithFacebook] IsFaulted: " + task.Exception);
                                result(null, FirebaseStatus.IsFaulted);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        UILogView.LogError("[DoSignInWithFacebook] Exception: " + ex.Message);
                        result(null, FirebaseStatus.IsFaulted);
                    }
                    isProcess = false;
                });
            }
            catch (Exception ex)
            {
                UILogView.LogError("[DoSignInWithFacebook] Exception: " + ex.Message);

                result(null, FirebaseStatus.IsFaulted);
                isProcess = false;
            }

            float elapsedTime = 0;
            while (elapsedTime < instance.timeOut && isProcess)
            {
                Debug.LogWarning("TimeOut: " + elapsedTime.ToString("0.0"));
                elapsedTime += Time.deltaTime;

                yield return null;
            }

            if (isProcess)
            {
                result(null, FirebaseStatus.TimeOut);
                UILogView.LogError("[DoSignInWithFacebook] TimeOut " + elapsedTime.ToString("0.0"));
            }
        }
    }

    /// <summary>
    /// Does nothing if no sign-in method has created firebaseAuth yet.
    /// </summary>
    public static void SignOut()
    {
        if (firebaseAuth != null)
            firebaseAuth.SignOut();
    }

    public static void Log(string name, string parameterName, string parameterValue)
    {
    }

    public static void Log(string name, Dictionary<string, object> dictionary)
    {
    }
}

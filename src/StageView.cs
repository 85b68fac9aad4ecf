/*
 * Shows one stage card and runs the path from tapping it to gameplay. FillData stores the stage
 * and track, then sets the number, lock glyph and rank depending on whether the stage is unlocked
 * or a temporary unlock is still running. Click checks lives, the rate prompt and the lock,
 * applies player speed and camera defaults, and starts Loading. Loading downloads audio and note
 * data for online URLs. LoadGamePlay then plays the song, loads the note data, fills the bar to
 * MapRegenaration.startFillAmount and builds the map. loadingStatus starts as Checking and any
 * failure overwrites it, which sends the flow to DoRollBack to empty the bar and show an error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StageView : MonoBehaviour
{
    /// <summary>
    /// Reset to Checking each time Click starts loading. Every later step proceeds only while it is
    /// still Checking.
    /// </summary>
    public AssetBundleStatus    loadingStatus;
    public Text                 numbText;
    public Text                 titleText;
    public Text                 isLocked;
    public GameObject           imageGroup;
    public Image                image;
    public Image                imageLoad;
    public Image                imageTimer;
    public Image                imageRank;
    public List<Sprite>         listRanks;

    public Stage                stage;
    public Track                track;

    #region Default script

    /// <summary>
    /// A null argument keeps the stored stage or track, so FillData() with no arguments just
    /// redraws. It returns false only when an exception is caught.
    /// </summary>
    public bool FillData(Stage _stage = null, Track _track = null)
    {
        try
        {
            if(_stage != null)
            {
                stage = _stage;
            }
            if(_track != null)
            {
                track = _track;
            }

            if(stage != null && track != null)
            {
                //setup unlock stage with config for first 3 stage
                if(stage.numb <= GameUIManager.userData.gameConfig.unlockDefault)
                {
                    stage.unlock        = 1;
                }

                //check ready to play state
                var checkReadyToPlay = stage.unlock == 1 || stage.unlockTemp >= DateTime.Now.Ticks;
                
                titleText.text  = track.name;
                
                //get more stage
                if(string.IsNullOrEmpty(track.id))
                {
                    image.color = new Color32(0, 0, 0, 255);
                    numbText.gameObject.SetActive(false);
                    isLocked.text   = "\uE006";
                    isLocked.color  = new Color32(255, 255, 255, 255);
                    isLocked.gameObject.SetActive(true);
                    imageRank.gameObject.SetActive(false);

                    // Only the placeholder with index 9999 on a stage numb of 10 or less gets this
                    // title. Click treats the same condition as a request to reload content.
                    if(track.index == 9999 && stage.numb <= 10)
                    {
                        titleText.text = "get more...";
                    }
                }
                //stage with data
                else
                {
                    image.color = new Color32(255, 255, 255, 255);
                    numbText.text = stage.numb.ToString();
                    numbText.gameObject.SetActive(checkReadyToPlay);

                    isLocked.text = "\uE72E";
                    isLocked.color = new Color32(0, 0, 0, 255);
                    isLocked.gameObject.SetActive(!checkReadyToPlay);

                    // stage.rank indexes listRanks directly, so it must lie in
                    // 0..listRanks.Count-1. An out-of-range rank throws, is caught below, and
                    // makes FillData return false.
                    imageRank.sprite = listRanks[stage.rank];
                    imageRank.gameObject.SetActive(checkReadyToPlay);
                }
            }
        }
        catch(Exception ex)
        {
            UILogView.LogError("[StageView] FillData: " + ex.Message);
            return false;
        }
        return true;
    }
    
    public void Click()
    {
        if(!string.IsNullOrEmpty(track.id))
        {
            GameUIManager.curStageView  = this;
            GameUIManager.curTrack      = track;
            GameUIManager.curStage      = stage;

            //Double check for stage unlock time
            if(GameUIManager.curStage.unlockTemp <= DateTime.Now.Ticks 
                || GameUIManager.curStage.unlock == 1)
            {
                GameUIManager.curStage.unlockTemp = 0;
            }

            // With no lives left, the IAP popup opens and nothing else runs, including the log at
            // the end.
            if(GameUIManager.userData.currentLife <= 0)
            {
                GameUIManager.instance.popupIAP.Show();
                return;
            }
            else
            {
                if(GameUIManager.curStage.unlock == 1 || GameUIManager.curStage.unlockTemp > DateTime.Now.Ticks)
                {
                    var maxDieCount = GameUIManager.GetMaxDieCountToRate();
                    // With maxDieCount 5, the prompt appears when totalPlay is 4, 9, 14 and so on.
                    // Showing it does not start loading. Cancelling bumps totalPlay, so the next
                    // tap goes straight to loading.
                    if (!GameUIManager.userData.isRated && (GameUIManager.curStage.totalPlay + 1) % maxDieCount == 0)
                    {
                        GameUIManager.MesBox.Show("Love it...!?",
                        "Rate, write your review and don't forget give it 5 star!",
                        "Thank you!", false,
                        () =>
                        {
                            GameHelper.instance.Rate();
                            GameUIManager.userData.isRated = true;
                        }, () =>
                        {
                            GameUIManager.curStage.totalPlay++;
                        });
                    }
                    else
                    {
                        // A fillAmount of 0 means no load is running on the current card.
                        // GetCurrentStage and DoRollBack both return it to 0, so a second tap
                        // during loading is ignored.
                        if (GameUIManager.curStageView.imageLoad.fillAmount == 0)
                        {
                            GameUIManager.Toast.ShowLoading(string.Empty, 5);

                            loadingStatus = AssetBundleStatus.Checking;
                            MapRegenaration.instance.ClearAll();

                            // Missing track settings get defaults written into the track itself:
                            // speed 0.135, smoothCam 5, and zoom sizes {8, 7.5, 8.5, 9}.
                            if (GameUIManager.curTrack.speed == 0)
                                GameUIManager.curTrack.speed = 0.135f;

                            if (GameUIManager.curTrack.smoothCam <= 0)
                                GameUIManager.curTrack.smoothCam = 5;

                            if (GameUIManager.curTrack.zoomCam == null)
                                GameUIManager.curTrack.zoomCam = new float[] { 8, 7.5f, 8.5f, 9 };

                            // A speed slider, when present, overrides the track speed. Otherwise
                            // speed is at least 0.135, and camera smoothing is always at least 1.
                            if (MapRegenaration.instance.speedSlider != null)
                            {
                                MapRegenaration.instance.player.speed = MapRegenaration.instance.speedSlider.GetValueScaled();
                            }
                            else
                            {
                                MapRegenaration.instance.player.speed = Mathf.Max(GameUIManager.curTrack.speed, 0.135f);
                            }
                            MapRegenaration.instance.player.smoothCameraLevel = Mathf.Max(GameUIManager.curTrack.smoothCam, 1);
                            CameraFollow.instance.zoomSizes = GameUIManager.curTrack.zoomCam;

                            StartCoroutine(Loading());
                        }
                    }
                }
                else
                {
                    // A locked stage offers the unlock box only when its index is 1 or more.
                    if(GameUIManager.curStage.index - 1 >= 0)
                        GameUIManager.MesBox.Unlock();
                }
            }

            UILogView.Log("[StageView] " + GameUIManager.curTrack.name + 
                    "\nspeed: " + GameUIManager.curTrack.speed +
                    "\ncamera: " + GameUIManager.curTrack.smoothCam +
                    "\nrank: " + GameUIManager.curStage.rank +
                    "\nperfect: " + GameUIManager.curStage.perfect +
                    "\nprocess: " + GameUIManager.curStage.process +
                    "\ntotalPlay: " + GameUIManager.curStage.totalPlay +
                    "\ntotalTime: " + GameUIManager.curStage.totalTime +
                    "\nunlock: " + GameUIManager.curStage.unlock +
                    "\nunlockTemp: " + GameUIManager.curStage.unlockTemp);
        }
        else if(string.IsNullOrEmpty(track.id) && track.index == 9999 && stage.numb <= 10)
        {
            // For the placeholder card, game data is reloaded after a connection check, or the
            // no-internet notice is shown.
            ConnectionHelper.Check(
            (result) =>
            {
                if(result)
                {
                    GameUIManager.instance.ResetGameData(false);
                }
                else
                {
                    GameUIManager.Toast.ShowError("Oops...!\n" + ConnectionHelper.instance.noInternetNotice);
                }
            });
        }
    }

    IEnumerator Loading()
    {
        //asign global game state
        GameUIManager.curStageView  = this;
        GameUIManager.curTrack      = track;
        GameUIManager.curStage      = stage;

        //save last play stage
        GameUIManager.userData.lastPlayStage = stage.index;
        
        #region Setup loading bar
        // Bar targets are fractions of startFillAmount: 10% for this warm-up, 80% after audio, 90%
        // after note data, then 95% and 100% in LoadGamePlay. For example, with startFillAmount 1
        // the warm-up adds 0.01 per frame for about 10 frames.
        var maxFillAmount = MapRegenaration.startFillAmount;
        GameUIManager.instance.status.text = "Processing... please wait!";
        GameUIManager.curStageView.imageTimer.gameObject.SetActive(true);
        while(GameUIManager.curStageView.imageLoad.fillAmount < (maxFillAmount * 0.1f))
        {
            GameUIManager.curStageView.imageLoad.fillAmount += 0.01f;
            GameUIManager.instance.OnAssetDownloadProgress("Processing...", GameUIManager.curStageView.imageLoad.fillAmount, 
                GameUIManager.curStageView.imageLoad.fillAmount, maxFillAmount * 0.1f);
            yield return null;
        }
        #endregion

        //full online mode
        if(!string.IsNullOrEmpty(GameUIManager.curTrack.urlAudio) && GameUIManager.curTrack.urlAudio.Contains("http"))
        {
            //load audio
            yield return GameUIManager.instance.GetContent<AudioClip>(GameUIManager.curTrack, 
                (content, status) =>
                {
                    // Null content, or any status other than Done, is stored in loadingStatus. A
                    // clip already in allMusics under the same source name is kept, and the new
                    // one is not added.
                    if(content != null && status == (int)AssetBundleStatus.Done)
                    {
                        if(!UIManager.instance.allMusics.ContainsKey(GameUIManager.curTrack.source))
                        {
                            UIManager.instance.allMusics.Add(GameUIManager.curTrack.source, content as AudioClip);
                        }
                    }
                    else
                    {
                        loadingStatus = (AssetBundleStatus)status;
                    }
                }, true, GameUIManager.curStageView.imageLoad.fillAmount, maxFillAmount * 0.8f);
        }

        //load midi
        if(loadingStatus == AssetBundleStatus.Checking &&
            !string.IsNullOrEmpty(GameUIManager.curTrack.urlMidi) && GameUIManager.curTrack.urlMidi.Contains("http"))
        {
            yield return GameUIManager.instance.GetContent<byte[]>(GameUIManager.curTrack, 
            (asset, status) =>
            {
                if(asset != null && status == (int)AssetBundleStatus.Done)
                {
                    if(!UIManager.instance.allMidis.ContainsKey(GameUIManager.curTrack.note))
                    {
                        UIManager.instance.allMidis.Add(GameUIManager.curTrack.note, asset as byte[]);
                    }
                }
                else
                {
                    loadingStatus = (AssetBundleStatus)status;
                }
            }, true, GameUIManager.curStageView.imageLoad.fillAmount, maxFillAmount * 0.9f);
        }

        // Any stored failure status goes to DoRollBack as its error number.
        if(loadingStatus == AssetBundleStatus.Checking)
        {
            yield return LoadGamePlay(maxFillAmount);
        }
        else
        {
            yield return DoRollBack((int)loadingStatus);
        }
    }

    IEnumerator LoadGamePlay(float maxFillAmount)
    {
        #region Setup loading bar
        while (GameUIManager.curStageView.imageLoad.fillAmount < (maxFillAmount * 0.9f))
        {
            GameUIManager.curStageView.imageLoad.fillAmount += 0.01f;
            GameUIManager.instance.OnAssetDownloadProgress("Processing...", GameUIManager.curStageView.imageLoad.fillAmount,
                GameUIManager.curStageView.imageLoad.fillAmount, maxFillAmount * 0.9f);
            yield return null;
        }

        //asign global game state
        GameUIManager.curStageView  = this;
        GameUIManager.curTrack      = track;
        GameUIManager.curStage      = stage;
        #endregion

        //load song
        yield return UIManager.instance.DoPlayMusic(GameUIManager.curTrack.source, 0, false, 0.1f, false, false,
            (isLoaded) =>
            {
                // A failed play sets AssetNull. Note loading is then skipped, and the end of this
                // method rolls back with 999.
                if(!isLoaded)
                loadingStatus = AssetBundleStatus.AssetNull;
            });

        #region Setup loading bar
        while (GameUIManager.curStageView.imageLoad.fillAmount < (maxFillAmount * 0.95f))
        {
            GameUIManager.curStageView.imageLoad.fillAmount += 0.01f;
            GameUIManager.instance.OnAssetDownloadProgress("Processing...", GameUIManager.curStageView.imageLoad.fillAmount,
                GameUIManager.curStageView.imageLoad.fillAmount, maxFillAmount * 0.95f);
            yield return null;
        }
        #endregion

        //load midi
        if(loadingStatus == AssetBundleStatus.Checking)
        {
            yield return UIManager.instance.DoLoadMidi(GameUIManager.curTrack.note,
                (isLoaded) =>
                {
                    if(!isLoaded)
                      loadingStatus = AssetBundleStatus.AssetNull;
                });
        }

        #region Setup loading bar
        while (GameUIManager.curStageView.imageLoad.fillAmount < (maxFillAmount * 1f))
        {
            GameUIManager.curStageView.imageLoad.fillAmount += 0.01f;
            GameUIManager.instance.OnAssetDownloadProgress("Processing...", GameUIManager.curStageView.imageLoad.fillAmount,
                GameUIManager.curStageView.imageLoad.fillAmount, maxFillAmount * 1f);
            yield return null;
        }
        #endregion

        //gen new map
        if(loadingStatus == AssetBundleStatus.Checking)
        { 
            // The menu music fades out before the switch to gameplay. The reborn count is reset so
            // each new run starts from zero.
            yield return UIManager.instance.DoMusicFadeOut(0.2f);
            GameUIManager.instance.status.text = "Have a relaxing time!";

            if(GameUIManager.instance.popupGameOver != null)
            {
                GameUIManager.instance.popupGameOver.rebornCount = 0;
            }

            //asign global game state
            GameUIManager.curStageView  = this;
            GameUIManager.curTrack      = track;
            GameUIManager.curStage      = stage;

            GameUIManager.instance.GoToGamePlay();
            // If Regenarate returns false after the switch to gameplay, the load rolls back with
            // error 5.
            if(!MapRegenaration.instance.Regenarate(GameUIManager.curTrack.note))
            {
                yield return DoRollBack(5);
            }
            
        }
        else
        {
            yield return DoRollBack(999);
        }
    }

    public IEnumerator DoRollBack(int status)
    {
        StopCoroutine(Loading());

        // The bar drains by 0.01 per frame, about 90 frames from 0.9. Game content and the touch
        // panel are then hidden and the error toast is shown.
        while(GameUIManager.curStageView.imageLoad.fillAmount > 0)
        {
            yield return null;
            GameUIManager.curStageView.imageLoad.fillAmount -= 0.01f;
        }

        GameUIManager.curStageView.imageTimer.gameObject.SetActive(false);
        GameUIManager.curStageView.imageLoad.fillAmount = 0;
        GameUIManager.instance.gameContent.SetActive(false);
        GameUIManager.instance.touchPanel.SetActive(false);
        GameUIManager.Toast.Hide(true);
  
        var errorTitle = string.Empty;
        var errorDetail = string.Empty;

        // NotUpdatedCache and lost or missing connection get readable messages. Every other code,
        // such as 5 or 999 from LoadGamePlay, is shown as ERROR# with its number.
        if (status == (int)AssetBundleStatus.NotUpdatedCache)
        {
            errorTitle = "Please connect to the internet...";
            errorDetail = "to download necessary files";
        }
        else if (status == (int)AssetBundleStatus.LostConnection
                || status == (int)AssetBundleStatus.NoInternet)
        {
            errorTitle = "Connetion was lost...";
            errorDetail = ConnectionHelper.instance.noInternetNotice;
        }
        else
        {
            errorTitle = "Unable to load game...";
            errorDetail = "Please send us this error report to help fix! ERROR#" + status;
        }

        GameUIManager.Toast.ShowError(errorTitle + "\n" + errorDetail);
        // The status line keeps the first line of the error after the toast.
        GameUIManager.instance.status.text = errorTitle;
    }
    #endregion
}

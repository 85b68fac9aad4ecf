/*
 * Drives the end-of-run popup. Show fills in the track title, an animated progress bar and the
 * rank sprite, and picks a hint line. It then chooses which buttons appear by comparing the run's
 * progress with save points read from GameUIManager. A run between the two save points offers a
 * continue; DoCheckReborn, run on UIManager.instance, drains the button's timer image and then
 * swaps in the normal end buttons. Show also may unlock the next stage, saves the result and
 * counts the death toward a skippable ad, while AddRebornCount and the reset methods adjust the
 * counters it reads.
 */
using System;
using System.Collections;
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PopupGameOver : MonoBehaviour
{
    public Text       title;
    public Image      rankImage;
    public Slider     processSlide;
    public Text       processText;
    public Text       note;
    public Button buttonRebornByAds;
    public Image  timerRebornByAds;
    public Button buttonRebornByNone;
    public Image  timerRebornByNone;
    public Button     buttonBack;
    public Button     buttonRestart;
    public Button     buttonShare;
    public Button     buttonNext;

    public List<Sprite> rankImageList;
    public UIAnimation  anim;
    public string[]     listString;

    /// <summary>
    /// Its ShowAdsCanSkip is called from CheckDieToShowSkipAds once dieCount reaches
    /// dieCountToShowAds.
    /// </summary>
    public PresentAdReward adsSkip;
    /// <summary>
    /// Deaths counted by CheckDieToShowSkipAds and lowered by one on each AddRebornCount.
    /// </summary>
    public int             dieCount;
    /// <summary>
    /// Continues counted by AddRebornCount while ads are active; the ad-backed continue is offered
    /// only once this reaches GetMaxRebornCountToShowAds.
    /// </summary>
    public int             rebornCount;
    /// <summary>
    /// Thresholds cached by Show; CheckDieToShowSkipAds reads dieCountToShowAds, so it relies on
    /// Show having assigned it first.
    /// </summary>
    private int dieCountToShowAds;
    private int rebonrCountToShowAds;
    private int subFontSize    = 32;
    /// <summary>
    /// Built only when a continue is offered, then written into note when DoCheckReborn's countdown
    /// ends.
    /// </summary>
    private string perfectStatus = string.Empty;
    /// <summary>
    /// Started on UIManager.instance rather than on this component, so it must be stopped through
    /// UIManager.instance as well.
    /// </summary>
    private Coroutine checkRebornRoutine;

    /// <summary>
    /// rank indexes rankImageList and process is treated as a percentage where 100 means the track
    /// is complete.
    /// </summary>
    public void Show(int score, int perfect, int rank, int process)
    {
        try
        {
            // Every button starts hidden; the branches below switch on only the ones that fit this
            // run.
            buttonBack.gameObject.SetActive(false);
            buttonNext.gameObject.SetActive(false);
            buttonRestart.gameObject.SetActive(false);
            buttonShare.gameObject.SetActive(false);
            buttonRebornByNone.gameObject.SetActive(false);
            buttonRebornByAds.gameObject.SetActive(false);

            timerRebornByAds.fillAmount  = 1;
            timerRebornByNone.fillAmount = 1;
            // A countdown left from an earlier showing would otherwise keep running and swap the
            // buttons later.
            if (checkRebornRoutine != null)
                UIManager.instance.StopCoroutine(checkRebornRoutine);

            title.text           = GameUIManager.curTrack.name;
            note.text            = string.Empty;
            processSlide.value   = 0;
            processText.text     = string.Empty;
            // Animates the bar after a 0.5 s delay over process × 0.02 s clamped to 0.5–1.5 s: 40%
            // takes 0.8 s, 10% takes 0.5 s, 100% takes 1.5 s. Shown values are truncated and the
            // percent sign appears only above 9.
            DOVirtual.Float(0, process, Mathf.Clamp(process * .02f, .5f, 1.5f), p =>
            {
                processSlide.value = (int)p;
                if (p > 9)
                    processText.text = (int)p + "<size=20>%</size>";
                else
                    processText.text = (int)p + "<size=20></size>";
            }).SetDelay(.5f);
            // rank must be a valid index into rankImageList.
            rankImage.sprite = rankImageList[rank];

            var minSavePoint = GameUIManager.GetMinSavePoint();
            var maxSavePoint = GameUIManager.GetMaxSavePoint();
            dieCountToShowAds    = GameUIManager.GetMaxDieCountToShowAds();
            rebonrCountToShowAds = GameUIManager.GetMaxRebornCountToShowAds();
            
            // While neither the stored best nor this run is complete, the hint gives the gap to
            // the best plus one (best 60, run 45 gives "Need more 16%") or, when the run matches
            // or beats it, the gap to 100.
            if (GameUIManager.curStage.process < 100 && process < 100)
            {
                if (GameUIManager.curStage.process > process)
                    title.text += "\n<size=" + subFontSize + ">Need more " + (GameUIManager.curStage.process - process + 1) + "% for new best</size>";
                else
                    title.text += "\n<size=" + subFontSize + ">Need more " + (100 - process) + "% to get 3 stars</size>";

                if (process > 9)
                    note.text = perfect + "% perfect";
                else
                    note.text = "Don't give it up!";
            }
            else if (GameUIManager.curStage.perfect > perfect && perfect < 100)
            {
                title.text += "\n<size=" + subFontSize + ">" + (GameUIManager.curStage.perfect - perfect) + "% perfect for the best</size>";
            }
            else
            {
                title.text += "\n<size=" + subFontSize + ">" + listString[UnityEngine.Random.Range(0, listString.Length)] + " like the bot?</size>";
            }

            // Below minSavePoint the run just ends; from minSavePoint up to maxSavePoint a
            // continue is offered; at or above maxSavePoint Next, Restart and Share appear and the
            // highscore sound plays.
            if (process < maxSavePoint)
            {
                if (process < minSavePoint)
                {
                    buttonBack.gameObject.SetActive(true);
                    buttonNext.gameObject.SetActive(false);
                    buttonShare.gameObject.SetActive(true);
                    buttonRebornByNone.gameObject.SetActive(false);
                    buttonRebornByAds.gameObject.SetActive(false);
                    buttonRestart.gameObject.SetActive(true);
                    if (process > 9)
                        note.text = perfect + "% perfect";
                    else
                        note.text = "Do it again!";
                }
                else
                {
                    var canShowAds = false;
                    // The ad is checked only while ads are not removed; the zone comes from the
                    // button's PresentAdReward when it has a zoneId, otherwise "rewardedVideo".
                    if (!GameUIManager.userData.removedAds)
                    {
                        var preButtonRebornByAds = buttonRebornByAds.GetComponent<PresentAdReward>();
                        if (preButtonRebornByAds != null && !String.IsNullOrEmpty(preButtonRebornByAds.zoneId))
                            canShowAds = ZenAdManager.instance.IsAdWithZoneIdReady(preButtonRebornByAds.zoneId);
                        else
                            canShowAds = ZenAdManager.instance.IsAdWithZoneIdReady("rewardedVideo");
                    }
                    // Even with an ad ready, the ad-backed continue waits until rebornCount
                    // reaches the configured count; before that the free continue is shown, and
                    // both start the same countdown.
                    if (canShowAds && rebornCount >= GameUIManager.GetMaxRebornCountToShowAds())
                    {
                        buttonRebornByAds.gameObject.SetActive(true);
                        buttonRebornByNone.gameObject.SetActive(false);
                        note.text = "Watch a video\nto continue from last checkpoint?";
                        checkRebornRoutine = UIManager.instance.StartCoroutine(DoCheckReborn());
                        AnalyticsHelper.instance.ShowAd_ToReborn("Show");
                    }
                    else
                    {
                        buttonRebornByAds.gameObject.SetActive(false);
                        buttonRebornByNone.gameObject.SetActive(true);
                        note.text = "Continue from last checkpoint?";
                        checkRebornRoutine = UIManager.instance.StartCoroutine(DoCheckReborn());
                    }

                    perfectStatus = listString[UnityEngine.Random.Range(0, listString.Length)] + " " + perfect + "% perfect";
                    UIManager.instance.PlaySound("sfx_achievement_unlocked");
                }
            }
            else
            {
                buttonBack.gameObject.SetActive(false);
                buttonNext.gameObject.SetActive(true);
                buttonRestart.gameObject.SetActive(true);
                buttonShare.gameObject.SetActive(true);
                buttonRebornByNone.gameObject.SetActive(false);
                buttonRebornByAds.gameObject.SetActive(false);
                note.text = listString[UnityEngine.Random.Range(0, listString.Length)] + " " + perfect + "% perfect";
                UIManager.instance.PlaySound("sfx_highscore");
            }

            // Reaching the rank threshold marks the next stage index for unlocking; newTrackUnlock
            // is not cleared here, so a value left from before also leads into the check below.
            if (rank >= GameUIManager.GetRankToUnlockNewStage())
            {
                GameUIManager.newTrackUnlock = GameUIManager.curStage.index + 1;
            }
            if (GameUIManager.newTrackUnlock > 0) //show popup if unlock new track
            {
                // Acts only when the current stage's temporary unlock time has passed, the target
                // index is within the count of tracks with an id, and that stage is still locked;
                // it then becomes unlocked and its temporary time is cleared.
                if (GameUIManager.curStage.unlockTemp < DateTime.Now.Ticks)
                {
                    if (GameUIManager.newTrackUnlock <= GameUIManager.userData.tracks.Where(x => !String.IsNullOrEmpty(x.id)).Count()
                        && GameUIManager.userData.stages[GameUIManager.newTrackUnlock].unlock == 0)
                    {
                        GameUIManager.userData.stages[GameUIManager.newTrackUnlock].unlock = 1;
                        GameUIManager.userData.stages[GameUIManager.newTrackUnlock].unlockTemp = 0;
                        GameUIManager.Toast.ShowUnlock("Unlock “" + GameUIManager.userData.tracks[GameUIManager.newTrackUnlock].name + "”...");
                    }
                }
            }

            GameUIManager.SaveUserData(score, perfect, rank, process, false);
            
            const bool isWarning = false;
            UILogView.Log("[GameOver] " + GameUIManager.curTrack.name
                                        + "\ndieCount: " + dieCount + " / " + dieCountToShowAds
                                        + "\nrebornCount: " + rebornCount + " / " + rebonrCountToShowAds
                                        + "\ntotalPlay: " + GameUIManager.curStage.totalPlay
                                        + "\ntotalTime: " + GameUIManager.curStage.totalTime, isWarning);
            // Counts this death and may play the skippable ad, using the threshold cached above.
            CheckDieToShowSkipAds();
            AnalyticsHelper.instance.GameOver("Show");
        }
        catch (Exception e)
        {
            UILogView.LogError("[GameOver] Exception: " + e.Message);
        }

        anim.Show(false);
    }

    /// <summary>
    /// Waits one frame, then lowers the visible reborn timer's fill by 0.0025 per frame, so a full
    /// timer lasts 400 frames (about 6.7 s at 60 fps); RemoveRebornCountdown can shorten it. If
    /// neither reborn button is active it goes straight to the end buttons.
    /// </summary>
    IEnumerator DoCheckReborn()
    {
        //wait for animation play
        if (buttonRebornByAds.gameObject.activeSelf)
        {
            while (timerRebornByAds.fillAmount > 0)
            {
                yield return null;
                timerRebornByAds.fillAmount -= .0025f;
            }
        }
        else if (buttonRebornByNone.gameObject.activeSelf)
        {
            while (timerRebornByNone.fillAmount > 0)
            {
                yield return null;
                timerRebornByNone.fillAmount -= .0025f;
            }
        }

        // When the timer runs out the continue offer is replaced, with Next shown instead of Share
        // while a stage unlock is pending.
        note.text = perfectStatus;
        buttonBack.gameObject.SetActive(true);
        buttonRestart.gameObject.SetActive(true);
        if (GameUIManager.newTrackUnlock > 0)
        {
            buttonNext.gameObject.SetActive(true);
            buttonShare.gameObject.SetActive(false);
        }
        else
        {
            buttonNext.gameObject.SetActive(false);
            buttonShare.gameObject.SetActive(true);
        }
        buttonRebornByNone.gameObject.SetActive(false);
        buttonRebornByAds.gameObject.SetActive(false);
    }

    public void ResetDieCount()
    {
        dieCount = 0;
    }

    public void ResetRebornCount()
    {
        if (checkRebornRoutine != null)
            UIManager.instance.StopCoroutine(checkRebornRoutine);
        checkRebornRoutine = null;
        rebornCount = 0;
    }

    /// <summary>
    /// A continue undoes one counted death so it does not push toward the skippable ad; rebornCount
    /// grows only while ads are active.
    /// </summary>
    public void AddRebornCount()
    {
        if (!GameUIManager.userData.removedAds)
            rebornCount++;

        dieCount--;
    }

    /// <summary>
    /// dieCount rises only when the stage's stored progress is above dieCountToShowAds, and the ad
    /// plays once dieCount reaches that value; nothing happens when ads are removed.
    /// </summary>
    public void CheckDieToShowSkipAds()
    {
        if (!GameUIManager.userData.removedAds)
        {
            if (GameUIManager.curStage.process > dieCountToShowAds)
                dieCount++;

            if (dieCount >= dieCountToShowAds)
            {
                adsSkip.ShowAdsCanSkip();
            }
        }
    }

    /// <summary>
    /// Halves whatever is left of the active timer, e.g. 0.8 becomes 0.4, so DoCheckReborn finishes
    /// sooner; nothing happens once the timer is empty.
    /// </summary>
    public void RemoveRebornCountdown()
    {
        if (buttonRebornByAds.gameObject.activeSelf && timerRebornByAds.fillAmount > 0)
        {
            timerRebornByAds.fillAmount -= (timerRebornByAds.fillAmount / 2);
            AnalyticsHelper.instance.ShowAd_ToReborn("Skip");
            
        }
        else if (buttonRebornByNone.gameObject.activeSelf && timerRebornByNone.fillAmount > 0)
        {
            timerRebornByNone.fillAmount -= (timerRebornByNone.fillAmount / 2);
            AnalyticsHelper.instance.ShowAd_ToReborn("Skip");
            
        }
    }
}

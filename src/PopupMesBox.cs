/*
 * One dialog reused for several presets: a generic message, a stage unlock offer, a new-version
 * notice, a lives offer and a data reset. Each preset sets the text, switches its own set of
 * buttons on or off, replaces their click handlers and then plays the show animation. Handlers
 * hide the dialog first and run their callback from the hide animation's completion. The shared
 * cancelAction field ties Show, ShowNewVersion and GetLifes together, because their Cancel and
 * Close handlers read it only when clicked.
 */
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PopupMesBox : MonoBehaviour
{
    public Text title;
    public Text note;
    public Button okButton;
    public Button downloadButton;
    public Button closeButton;
    public Button cancelButton;
    public Button watchAdsToUnlockButton;
    public Button watchAdsToGetLifesButton;

    public UIAnimation anim;
    public UIAnimation contentAnim;
    public TweenCallback cancelAction;
    public  int titleSize = 54;

    /// <summary>
    /// onlyShowOk hides Cancel; the OK callback and cancelAction run only after the hide animation
    /// finishes.
    /// </summary>
    public void Show(string _title, string _mes, string _note = "", bool onlyShowOk = true, TweenCallback buttonOKAction = null, TweenCallback buttonCancelAction = null)
    {
        // Kept in the field because the Cancel and Close handlers read cancelAction when clicked,
        // so a later GetLifes or ShowNewVersion changes what they run.
        cancelAction = buttonCancelAction;
        title.text = "<size=" + titleSize + ">" + _title.ToUpper() + "</size>\n\n" + _mes;
        note.text = _note;

        okButton.gameObject.SetActive(true);
        downloadButton.gameObject.SetActive(false);
        watchAdsToUnlockButton.gameObject.SetActive(false);
        watchAdsToGetLifesButton.gameObject.SetActive(false);
        
        // Listeners are cleared first so repeated calls do not stack handlers left by earlier
        // presets.
        okButton.onClick.RemoveAllListeners();
        okButton.onClick.AddListener(() =>
        {
            anim.Hide(()=>
            {
                if (buttonOKAction != null)
                    buttonOKAction();
            });
        });

        cancelButton.gameObject.SetActive(!onlyShowOk);
        cancelButton.onClick.RemoveAllListeners();
        cancelButton.onClick.AddListener(() =>
        {
            anim.Hide(()=>
            {
                if (cancelAction != null)
                    cancelAction();
            });
        });
        
        // Close stays hidden in this preset, though its handler is still replaced.
        closeButton.gameObject.SetActive(false);
        
        closeButton.onClick.RemoveAllListeners();
        closeButton.onClick.AddListener(() =>
        {
            anim.Hide(()=>
            {
                if (cancelAction != null)
                    cancelAction();
            });
        });

        anim.Show();
    }

    public void Unlock()
    {
        // Works on the stage before the current one; for the first stage the index is -1 and
        // nothing is shown.
        var index = GameUIManager.curStage.index - 1;
        if (index >= 0 && index < GameUIManager.userData.stages.Count)
        {
            var preTrack = GameUIManager.userData.tracks[index];
            var preStage = GameUIManager.userData.stages.FirstOrDefault(x => x.id == preTrack.id);
            // When the previous stage's temporary unlock time has already passed, the text states
            // the star requirement; otherwise it asks whether to unlock the current track.
            if (preStage.unlockTemp < System.DateTime.Now.Ticks){
                title.text = "You must get " + GameUIManager.GetRankToUnlockNewStage() + " stars of\n\n<size=" + titleSize + ">\"" + preTrack.name.ToUpper()
                            + "\"</size>\n\nto unlock it";
            }else{
                title.text = "Do you want to unlock\n\n<size=" + titleSize + ">\"" + GameUIManager.curTrack.name.ToUpper() + "\"</size>";
            }
            note.text = "Watch a video to unlock temporarily"; 
            okButton.gameObject.SetActive(false);   
            downloadButton.gameObject.SetActive(false);
            watchAdsToUnlockButton.gameObject.SetActive(true);
            watchAdsToGetLifesButton.gameObject.SetActive(false);
            cancelButton.gameObject.SetActive(false);
            // Cancel and Close here only hide and log, ignoring cancelAction.
            cancelButton.onClick.RemoveAllListeners();
            cancelButton.onClick.AddListener(() =>
            {
                anim.Hide();
                AnalyticsHelper.instance.ShowAd_ToUnlock("Cancel");
            });

            closeButton.gameObject.SetActive(true);
            closeButton.onClick.RemoveAllListeners();
            closeButton.onClick.AddListener(() =>
            {
                anim.Hide();
                AnalyticsHelper.instance.ShowAd_ToUnlock("Cancel");
            });
            AnalyticsHelper.instance.ShowAd_ToUnlock("Show");
            anim.Show();
        }
    }

    public void ShowNewVersion(string appId)
    {
        // Cleared so Cancel and Close just hide without running a callback from an earlier preset.
        cancelAction = null;
        title.text = "<size=" + titleSize + ">" + "We're sorry...!".ToUpper() + "</size>" 
                                                + "\n\nSupport for this version of the game will end soon.\n\nPlease download the latest one for the best experience.";

        note.text = "<size=24> Download NOW </size>";
        watchAdsToUnlockButton.gameObject.SetActive(false);
        watchAdsToGetLifesButton.gameObject.SetActive(false);
        okButton.gameObject.SetActive(false);
        downloadButton.gameObject.SetActive(true);
        downloadButton.onClick.RemoveAllListeners();
        // Opens the Play Store page for appId once the hide animation ends.
        downloadButton.onClick.AddListener(() =>
        {
            anim.Hide(()=>
            {
                var url = string.Format("http://play.google.com/store/apps/details?id={0}", appId);
                Application.OpenURL(url);
            });
        });

        cancelButton.gameObject.SetActive(false);
        cancelButton.onClick.RemoveAllListeners();
        cancelButton.onClick.AddListener(() =>
        {
            anim.Hide(()=>
            {
                if (cancelAction != null)
                    cancelAction();
            });
        });
        
        closeButton.gameObject.SetActive(true);
        
        closeButton.onClick.RemoveAllListeners();
        closeButton.onClick.AddListener(() =>
        {
            anim.Hide(()=>
            {
                if (cancelAction != null)
                    cancelAction();
            });
        });

        anim.Show();
    }

    public void GetLifes(TweenCallback buttonCancelAction = null)
    {
        cancelAction = buttonCancelAction;
        title.text = "<size=" + titleSize + ">" + "Oops...!".ToUpper() + "</size>" + "\n\nYou haven't enough life to play";
        note.text = "Watch a video to get " + GameUIManager.GetBonusLifeEachAds() + " lifes";
        okButton.gameObject.SetActive(false);
        downloadButton.gameObject.SetActive(false);
        watchAdsToUnlockButton.gameObject.SetActive(false);
        watchAdsToGetLifesButton.gameObject.SetActive(true);
        cancelButton.gameObject.SetActive(false);
        cancelButton.onClick.RemoveAllListeners();
        cancelButton.onClick.AddListener(() =>
        {
            // anim.Hide receives cancelAction as it stands at click time.
            anim.Hide(cancelAction);
            AnalyticsHelper.instance.ShowAd_ToGetLifes("Cancel");
        });
        
        closeButton.gameObject.SetActive(true);
        closeButton.onClick.RemoveAllListeners();
        closeButton.onClick.AddListener(() =>
        {
            anim.Hide(cancelAction);
            AnalyticsHelper.instance.ShowAd_ToGetLifes("Cancel");
        });
        AnalyticsHelper.instance.ShowAd_ToGetLifes("Show");
        anim.Show();
    }

    /// <summary>
    /// Leaves cancelAction untouched; OK resets the saved data with ResetGameData(true) only after
    /// the popup has hidden.
    /// </summary>
    public void ResetData()
    {
        title.text = "<size=" + titleSize + ">" + "Reset data".ToUpper() + "</size>" + "\n\nAre you sure to delete your saved record?";
        note.text = "Are you sure?";
        okButton.gameObject.SetActive(true);
        okButton.onClick.RemoveAllListeners();
        okButton.onClick.AddListener(() =>
        {
            anim.Hide(()=>
            {
                GameUIManager.instance.ResetGameData(true);
                AnalyticsHelper.instance.ButtonClick("Reset PlayerData");
            });
        });

        cancelButton.gameObject.SetActive(true);
        cancelButton.onClick.RemoveAllListeners();
        cancelButton.onClick.AddListener(() =>
        {
            anim.Hide();
        });

        closeButton.gameObject.SetActive(true);
        closeButton.onClick.RemoveAllListeners();
        closeButton.onClick.AddListener(() =>
        {
            anim.Hide();
        });
        
        downloadButton.gameObject.SetActive(false);
        watchAdsToUnlockButton.gameObject.SetActive(false);
        watchAdsToGetLifesButton.gameObject.SetActive(false);
        anim.Show();
    }
}

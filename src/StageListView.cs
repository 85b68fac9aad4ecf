/*
 * Keeps the horizontal snap list of stage cards in step with the user's tracks and stages, and
 * plays a preview of whichever card is centred. FillData walks the tracks in index order and pairs
 * each with the stage of the same id. It then either creates a card or refreshes the existing one,
 * and after 0.3 s scrolls to a newly unlocked track or to the last played one. ResetView is
 * reachable statically through the instance set in Awake; it destroys every card and refills the
 * list. GetCurrentStage uses isChanging as a lock, so only one preview switch runs until its music
 * callback clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class StageListView : MonoBehaviour
{
   
    public UnityEngine.UI.Extensions.HorizontalScrollSnap uiListView;
    /// <summary>
    /// Set true by FillData and by GetCurrentStage. Only the DoPlayMusic callback and IsChanging
    /// clear it, and while it is true GetCurrentStage does nothing.
    /// </summary>
    public bool                     isChanging = false;
    /// <summary>
    /// The last StageListView to run Awake. ResetView does nothing while it is null.
    /// </summary>
    public static StageListView     instance;

    public void Awake()
    {
        instance = this;
    }
    public void FillData(bool reset)
    {
        if(reset) ResetView(false);
        
        isChanging = true;
    
        if(GameUIManager.userData != null && GameUIManager.userData.stages != null && GameUIManager.userData.tracks != null)
        {
            // Tracks with no stage of the same id are skipped. Cards are matched by stage id, so a
            // track whose id is already in listView refreshes that card instead of adding a
            // duplicate.
            foreach(var item in GameUIManager.userData.tracks.OrderBy(x => x.index))
            {
                // An exception for one track is logged, and the loop moves on to the next track.
                try
                {
                    var stage = GameUIManager.userData.stages.FirstOrDefault(x => x.id == item.id);
                    if(stage != null)
                    {
                        if(!listView.Any(x => x.stage.id == item.id))
                        {
                            var childView = uiListView.GetDetailView();
                            StageView view =  uiListView.GetUIView<StageView>(childView);
                            
                            view.FillData(stage, item);
                            listView.Add(view);
                            uiListView.AddChild(view.gameObject);
                        }
                        else
                        {
                            var view = listView.FirstOrDefault(x => x.stage.id == item.id);
                            if(view != null)
                            {
                                view.FillData(stage, item);
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    UILogView.LogError("[StageListView] UpdateLayout: " + ex.Message);
                }
            }
        }
        

        // A nonzero newTrackUnlock wins once and is reset to 0. Otherwise the list returns to
        // userData.lastPlayStage, which StageView.Loading sets to the stage index.
        DOVirtual.DelayedCall(0.3f, () =>
        {
            if (GameUIManager.newTrackUnlock != 0)
            {
                uiListView.UpdateLayout();
                uiListView.GoToScreen(GameUIManager.newTrackUnlock);
                GameUIManager.newTrackUnlock = 0;
            }
            else
            {
                uiListView.UpdateLayout();
                uiListView.GoToScreen(GameUIManager.userData.lastPlayStage);
            }
        });
    }
    #region Default script
    private List<StageView> listView = new List<StageView>();
    /// <summary>
    /// With fillData true the list is rebuilt at once through FillData(false). FillData(true) calls
    /// this with false so that clearing does not start a second fill.
    /// </summary>
    public static void ResetView(bool fillData = true)
    {
        if(instance != null)
        {
            foreach(var item in instance.listView)
            {
                Destroy(item);
            }
            instance.listView.Clear();

            GameObject[] results;
            instance.uiListView.RemoveAllChildren(out results);
            foreach(var item in results)
            {
                Destroy(item);
            }

            if(fillData)
                instance.FillData(false);
        }
    }

    public void IsChanging(bool _isChanging)
    {
        isChanging = _isChanging;
    }

    public void StopMusic()
    {
        UIManager.MusicFadeOut(0.1f);
    }

    /// <summary>
    /// A switch runs for the centred card only when no track is current, the music source is idle,
    /// or the card holds a different track id than curTrack.
    /// </summary>
    public void GetCurrentStage()
    {
        if(!isChanging)
        {
            isChanging = true;
            var view = uiListView.GetCurrentView<StageView>();
            if(view != null)
            {
                if(GameUIManager.curTrack == null ||  !UIManager.instance.musicAudioSource.isPlaying || 
                    (GameUIManager.curTrack != null && GameUIManager.curTrack.id != view.track.id))
                {
                    // The result of CheckTrackUnlock replaces the card's stage before it becomes
                    // curStage.
                    view.stage = GameUIManager.CheckTrackUnlock(view.stage);

                    //setup for UI game loading
                    GameUIManager.curStage = view.stage;
                    GameUIManager.curTrack = view.track;
                    GameUIManager.curStageView = view;
                    // StageView.Click starts loading only when fillAmount is 0, so this reset lets
                    // the newly centred card be played.
                    GameUIManager.curStageView.imageLoad.fillAmount = 0;
                    GameUIManager.curStageView.imageTimer.gameObject.SetActive(false);

                    //update with editor tool
                    GameUIManager.curStageView.FillData(view.stage, view.track);

                    if(MapRegenaration.instance.speedSlider != null)
                    {
                        MapRegenaration.instance.speedSlider.SetValueScaled(view.track.speed);
                    }

                    GameUIManager.instance.status.text = string.Empty;
                    // Plays curTrack.source as a preview. isChanging is cleared only in the
                    // callback, so further swipes are ignored until the music call reports back.
                    UIManager.instance.StartCoroutine(UIManager.instance.DoPlayMusic(GameUIManager.curTrack.source, 0, true, 0.1f, true, false, 
                    (isLoaded) =>
                    {
                        isChanging = false;
                    }));
                }
            }
        }
    }
    #endregion
}

/*
 * Builds event payloads from the stage and track state held in GameUIManager and sends them to
 * Unity Analytics as custom events. GameOver and LoadContent also pass the same payload to
 * FirebaseHelper.Log, while the ad, click and generic events go only to Unity Analytics. Each
 * method reads GameUIManager.curStage or curTrack itself and puts zeros, empty strings or a fixed
 * fallback event name in place of a null stage or track. Other code reaches it through the static
 * instance, which is set in Start.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public class AnalyticsHelper : MonoBehaviour {
	public static AnalyticsHelper instance;

	void Start() {
		// instance stays null until this Start runs, so calls made earlier in the frame order find
		// no helper; if several AnalyticsHelper components exist, the last one to start wins.
		instance = this;
	}

	public void GameOver(string _event) {

        // Every stat falls back to 0 when no stage is set, so a game over outside a stage still
        // sends all five keys.
        Dictionary<string, object> data= new Dictionary<string, object>(){
            { "event", _event},
            { "rank",GameUIManager.curStage!=null?GameUIManager.curStage.rank:0},
            { "process",GameUIManager.curStage!=null?GameUIManager.curStage.process:0 },
            { "perfect",GameUIManager.curStage!=null? GameUIManager.curStage.perfect:0 },
            { "totalPlay",GameUIManager.curStage!=null?GameUIManager.curStage.totalPlay:0 },
            { "totalTime",GameUIManager.curStage!=null?GameUIManager.curStage.totalTime:0 }
        };
        // The track name is the event name, so each track gets its own event with the stats as
        // parameters; "GameOver" is used only when no track is set.
        string eventName=GameUIManager.curTrack!=null?GameUIManager.curTrack.name:"GameOver";
        Analytics.CustomEvent(eventName, data);
		FirebaseHelper.Log(eventName, data);
    }
    public void LoadContent(string _status, string _message)
    {
        // Reports the outcome of a content load together with the current track's audio and MIDI
        // URLs, which are empty strings when no track is set.
        Dictionary<string, object> data =new Dictionary<string, object>() {
            { "status", _status},
            { "message", _message},
            { "urlAudio", GameUIManager.curTrack!=null ? GameUIManager.curTrack.urlAudio : string.Empty},
            { "urlMidi", GameUIManager.curTrack!=null ? GameUIManager.curTrack.urlMidi : string.Empty}
        };
        string eventName=GameUIManager.curTrack!=null ? GameUIManager.curTrack.name : "LoadContent";
        Analytics.CustomEvent(eventName, data);
		FirebaseHelper.Log(eventName, data);
    }
    public void ShowAd_ToGetLifes(string _action)
    {
        ShowAd("ShowAd_ToGetLifes", _action);
    }

    public void ShowAd_ToReborn(string _action)
    {
        ShowAd("ShowAd_ToReborn", _action);
    }

    public void ShowAd_ToUnlock(string _action)
    {
        ShowAd("ShowAd_ToUnlock", _action);
    }

    /// <summary>
    /// Shared by the three ShowAd_ wrappers, which differ only in the event name; the stage
    /// parameter is "Main" when no track is set.
    /// </summary>
    public void ShowAd(string _event, string _action)
    {
        Dictionary<string, object> data = new Dictionary<string, object>() {
                { "stage", GameUIManager.curTrack!=null ? GameUIManager.curTrack.name : "Main"},            
                { "action", _action}
            };

        Analytics.CustomEvent(_event, data);
    }
    
	/// <summary>
	/// The button name becomes the event name, and every click carries the same fixed "Click"
	/// parameter.
	/// </summary>
	public void ButtonClick(string name) {
        Dictionary<string, object> data = new Dictionary<string, object>() {
                { "event", "Click" }
            };
        Analytics.CustomEvent(name, data);
    }
    
    public void Event(string _eventName, Dictionary<string, object> _eventData=null)
    {
        if (_eventData == null)
            Analytics.CustomEvent(_eventName, null);
        else
            Analytics.CustomEvent(_eventName, _eventData);
    }
}

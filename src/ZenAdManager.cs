/*
 * Keeps one persistent ad handler across scenes that shows Unity Ads video by zone, pausing time
 * and audio during playback and reporting the outcome through a callback.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.Advertisements;
using DG.Tweening;
using VIEW;

public class ZenAdManager : MonoBehaviour {
	public static ZenAdManager instance;

	public bool isCheckingAd;

	void Awake () {
		//Only one instance of the advertisement handler may exist at any time.
		if (!instance) {
			instance = this;
			DontDestroyOnLoad (gameObject);
		} else {
			Destroy (gameObject);
		}
	}

	void Start(){
		UILogView.Log ("[AdManager] Unity Ads isInitialized: " + Advertisement.isInitialized + " isSupported: " + Advertisement.isSupported, false, false);
	}

	//Pause/resume game around video ad
	IEnumerator WaitForAdEditor() {
		// The scale is saved so it can be restored; a saved value of 0 resumes at 1, so the game
		// never stays frozen.
		float currentTimescale = Time.timeScale;
		Time.timeScale = 0.0f;
		AudioListener.pause = true;
		// The coroutine starts before Show is called, so it skips one frame before polling
		// isShowing.
		yield return null;
		while(Advertisement.isShowing) yield return null;
		AudioListener.pause = false;
		if (currentTimescale > 0f) {
			Time.timeScale = currentTimescale;
		} else {
			Time.timeScale = 1f;
		}
	}

	public void ShowVideoAd(Action<ShowResult> adCallBackAction = null, string zone = "video"){
		UILogView.Log ("[ShowVideoAd] Zone " + zone, false, false);
		StartCoroutine (WaitForAdEditor ());

		ShowOptions showOptions = new ShowOptions ();
		showOptions.resultCallback = adCallBackAction;

		if (Advertisement.IsReady (zone)) {
			Advertisement.Show (zone, showOptions);
			UILogView.Log ("[ShowVideoAd] isReady: " + zone, false, false);
		} else {
			// When the zone isn't ready, the callback gets Failed at once, and the pause coroutine
			// ends next frame since no ad is showing.
			if (adCallBackAction != null) {
				adCallBackAction (ShowResult.Failed);
			}
			if (zone != "video") {
				DOVirtual.DelayedCall (1f, ()=>{
					GameUIManager.Toast.ShowNotice("Oops...! Video is not ready, try again...");
				}, true);
			}
		}
	}

	public bool IsAdWithZoneIdReady(string zoneId) {
		return Advertisement.IsReady (zoneId);
	}
}

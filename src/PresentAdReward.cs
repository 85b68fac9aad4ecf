/*
 * Lets a UI object request a video ad through ZenAdManager and turns the result into one of three
 * inspector-wired events: finished, skipped or failed. Both request methods set the manager's
 * isCheckingAd flag and show a loading toast. The callback clears the flag and hides the toast, so
 * any request made in between is ignored.
 */
using System;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Events;
using DG.Tweening;
using VIEW;

public class PresentAdReward : MonoBehaviour {
	// The target video ad zone
	public string zoneId = "rewardedVideo";

	[SerializeField]
	[Tooltip ("Event Player finished watching the video ad and is being rewarded with extra fuel.")]
	private FinishedEvent m_OnFinishedEvent = new FinishedEvent ();

	[SerializeField]
	[Tooltip ("Event Player skipped watching the video ad, no reward.")]
	private SkippedEvent m_OnSkippedEvent = new SkippedEvent ();

	[SerializeField]
	[Tooltip ("Event Player failed watching the video ad, no reward.")]
	private FailedEvent m_OnFailedEvent = new FailedEvent ();

	public FinishedEvent OnFinishedEvent {
		get { return m_OnFinishedEvent; }
		set { m_OnFinishedEvent = value; }
	}

	public SkippedEvent OnSkippedEvent {
		get { return m_OnSkippedEvent; }
		set { m_OnSkippedEvent = value; }
	}

	public FailedEvent OnFailedEvent {
		get { return m_OnFailedEvent; }
		set { m_OnFailedEvent = value; }
	}

	public void ShowAdsCanSkip(){
		if (!ZenAdManager.instance.isCheckingAd) {
			// Set before the request so taps made while it runs are dropped; only
			// ShowAdsRewardCallBack clears it.
			ZenAdManager.instance.isCheckingAd = true;
			GameUIManager.Toast.ShowLoading ("Checking video...", 5f);
			// Uses the fixed "video" zone, whose not-ready path shows no retry notice. It still
			// goes through the same callback, so finishing this ad also fires the finished event.
			ZenAdManager.instance.ShowVideoAd(ShowAdsRewardCallBack, "video");
		}
	}

	//========== Video Ad reward ==========
	public void ShowAdsReward(){
		if (!ZenAdManager.instance.isCheckingAd) {
			ZenAdManager.instance.isCheckingAd = true;
			GameUIManager.Toast.ShowLoading ("Checking video...", 5f);
			ZenAdManager.instance.ShowVideoAd(ShowAdsRewardCallBack, zoneId);
		}
	}

	void ShowAdsRewardCallBack (ShowResult result) {
		// Cleared first so a listener below may start another ad.
		ZenAdManager.instance.isCheckingAd = false;
		GameUIManager.Toast.Hide (true);

		switch (result) {
		case ShowResult.Finished:
			// Reward the user for watching the ad to completion.
			UILogView.Log (zoneId + " finished watching the video ad and is being rewarded", false, false);
			if (OnFinishedEvent != null) {
				OnFinishedEvent.Invoke ();
			}
			break;
		case ShowResult.Skipped:
			// Do not reward the user for skipping the ad.
			UILogView.Log (zoneId + " skipped watching the video ad, no reward", false, false);
			if (OnSkippedEvent != null) {
				OnSkippedEvent.Invoke ();
			}
			break;
		// Failed also arrives straight from ShowVideoAd when the zone isn't ready, before any ad
		// has played.
		case ShowResult.Failed:
			UILogView.LogError (zoneId + " ad failed, no reward", false);
			if (OnFailedEvent != null) {
				OnFailedEvent.Invoke ();
			}
			break;
		}
	}

	[Serializable]
	public class FinishedEvent : UnityEvent {}

	[Serializable]
	public class SkippedEvent : UnityEvent {}

	[Serializable]
	public class FailedEvent : UnityEvent {}
}

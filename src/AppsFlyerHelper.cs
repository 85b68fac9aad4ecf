/*
 * Sets up AppsFlyer tracking once at startup: it keeps this object alive across scene loads, lets
 * the app run in the background, and passes the dev key, the Android app id from GameHelper and
 * the debug flag to the SDK. Any exception is logged with its stack trace.
 */
using BestHTTP;
using OdinSerializer;
using System;
using Firebase;
using Firebase.Auth;
using UnityEngine;

public class AppsFlyerHelper : MonoBehaviour {

	public static AppsFlyerHelper instance;
	public string devKey=string.Empty;
	/// <summary>
	/// Assigned in Awake so that instance is already set when Start reads instance.devKey.
	/// </summary>
	void Awake() {
		instance = this;
	}

	void Start () {
		try {
			Application.runInBackground = true;
			DontDestroyOnLoad(this);
			AppsFlyer.init(instance.devKey);
			// GameHelper.instance must already be set here; if it is null, the exception lands in
			// the catch below and AppsFlyer is left partly initialized.
			AppsFlyer.setAppID(GameHelper.instance.androidAppId);
			AppsFlyer.setIsDebug(UILogView.isDebugMode);
			AppsFlyer.loadConversionData("StartUp");
			UILogView.Log("AppsFlyer Initialize: "+ GameHelper.instance.androidAppId);
		}catch(Exception e) {
			UILogView.LogError("AppsFlyer: "+e.Message+" at "+e.StackTrace);
		}
	}
}

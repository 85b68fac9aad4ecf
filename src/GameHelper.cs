using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class GameHelper : MonoBehaviour
{
	public static GameHelper instance;

	// Version
	public int buildVersion = 1701010000;
	public Text clientVersionText;

	// iOS
	[Space(10)]
	public string iOSAppId = string.Empty;
	public string iOSAppUrl = string.Empty;
	private string iOSRatingURI = "itms://itunes.apple.com/us/app/apple-store/id{0}?mt=8";

	// Android
	[Space(10)]
	public string androidAppId = string.Empty;
	public string androidAppUrl = string.Empty;
	private string androidRatingURI = "http://play.google.com/store/apps/details?id={0}";

	// Rate URL
	private string gameName;
	private string urlRate;

	// Share
	public string shareScreenshot = "screenshot.png";
	public string shareDescription = "Are you better than me? DOWNLOAD NOW:\n";

	// Mail
	public string subjectDefault = "Hi Rhythmbeat!";
	public string email = "feedback@mail.example";
	public string emailCC = "support@mail.example";

	// Android
	public List<GameObject> androidHideList = new List<GameObject>();

	// iOS
	public List<GameObject> iOSHideList = new List<GameObject>();

	void Awake()
	{
		instance = this;
	}

	void Start()
	{
		// Init game name
		if (string.IsNullOrEmpty(gameName))
		{
			gameName = Application.productName;
		}

		// Rate URL
		#if UNITY_IOS
		this.urlRate = string.Format(iOSRatingURI, iOSAppId);
		List<GameObject> hideList = iOSHideList;
		#else
		this.urlRate = string.Format(androidRatingURI, androidAppId);
		List<GameObject> hideList = androidHideList;
		#endif

		// Hide
		foreach(GameObject g in hideList)
		{
			g.SetActive(false);
		}

		// Version 
		clientVersionText.text = "version: " + Application.version + " (build: " + buildVersion + ")";
	}

	// RATE
	public void Rate()
	{
		// Go to store
		try
		{
			Application.OpenURL(this.urlRate);
		}
		catch (Exception e)
		{
			Debug.LogWarning("Unable to open URL: " + e.Message);
		}
	}

	// FEEDBACK
	public void Feedback()
	{
		string deviceId = string.Empty;

		// Subject
		string subject = escapeURL("Feedback from " + gameName);

		// Body
		string body = escapeURL("Please enter your message here"
			+ "\n\n\n\n"
			+ "\n!!! Please DO NOT modify this:"
			+ "\nApplication version: " + Application.version // To know user is using old version
			+ "\nBuild version:" + buildVersion
			+ "\nDevice Model: " + SystemInfo.deviceModel // To know which devices which OS. e.g. iPhone iOS8.1
			+ "\nSystem Memory: " + SystemInfo.systemMemorySize // Check device requirements.
			+ "\nGraphics Memory: " + SystemInfo.graphicsMemorySize
			+ "\nGraphics Name: " + SystemInfo.graphicsDeviceName
			+ "\nGraphics Vendor: " + SystemInfo.graphicsDeviceVendor
			+ "\nGraphics Version: " + SystemInfo.graphicsDeviceVersion
			+ deviceId);

		// Log
		UILogView.Log(body);

		// Open mail
		if(!string.IsNullOrEmpty(emailCC))
		{
			Application.OpenURL("mailto:" + email + "?cc=" + emailCC + "&subject=" + subject + "&body=" + body);
		}
		else
		{
			Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);
		}
	}

	// Escape URL
	private string escapeURL(string url)
	{
		return WWW.EscapeURL(url).Replace("+","%20");
	}

	// SHARE
	public void ShareScreenshot()
	{
		// Set flag
		ShareScreenshot(gameName, string.Empty);
	}

	// Share score screenshot
	public void ShareScreenshot(string subject, string text = "")
	{
		// Get path
		string screenshot = Application.persistentDataPath + "/" + shareScreenshot; 

		// Check exists
		if(File.Exists(screenshot))
		{
			File.Delete(screenshot);
		}
			
		// Take screenshot
		UnityEngine.ScreenCapture.CaptureScreenshot(shareScreenshot);

		// Check text
		if (string.IsNullOrEmpty(text))
		{
			text = shareDescription + androidAppUrl;
		}

		// Do share
		StartCoroutine(DelayedShare(subject, text, screenshot));
	}

	// Delayed share
	private IEnumerator DelayedShare(string subject, string text, string screenShotPath, string url = "")
	{
		// Loading
		GameUIManager.Toast.ShowLoading("Creating screenshot to share...", 5.0f);

		// Check timeout
		float elapsedTime = 0.0f;
		while
			(!File.Exists(screenShotPath) &&
			elapsedTime < 3.0f) // TIME OUT
		{
			elapsedTime += 1.0f;

			yield return new WaitForSeconds(1.0f);
		}

		// Check result
		if (File.Exists(screenShotPath))
		{
			// Do share
			Share(subject, text, screenShotPath, url);
		}
		else
		{
			UILogView.LogError("[CaptureScreenshot] TimeOut!!!", false);
		}

		// Hide toast
		GameUIManager.Toast.Hide(true);
	}

	// Share ... 
	public void Share(string subject, string shareText, string imagePath, string url)
	{
		try
		{
			#if UNITY_ANDROID
			AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
			AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
			intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));

			AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
			AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", "file://" + imagePath);
			intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"),uriObject);

			intentObject.Call<AndroidJavaObject>("setType", "image/png");

			if(!string.IsNullOrEmpty(subject))
			{
				intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), subject);
			}

			if(!string.IsNullOrEmpty(shareText))
			{
				intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), shareText);
			}

			AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");

			AndroidJavaObject activity = null;
			if(!string.IsNullOrEmpty(subject))
			{
				activity = intentClass.CallStatic<AndroidJavaObject>("createChooser", intentObject, subject + " - " + shareText);
				currentActivity.Call("startActivity", activity);
			}
			#endif
		}
		catch(Exception e)
		{
			UILogView.LogError("[Share] Exception: " + subject + "\n" + shareText + "\n" + e.Message, false);
		}
	}
}

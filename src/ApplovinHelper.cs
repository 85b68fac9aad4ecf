/*
 * Initializes the AppLovin SDK when the component starts, logging success through UILogView or
 * logging the exception message if initialization throws.
 */
using DarkTonic.MasterAudio;
using RSG;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ApplovinHelper : MonoBehaviour
{
    public string sdkKey = "YOUR_APPLOVIN_SDK_KEY";
    void Start()
    {
        try
        {
            AppLovin.InitializeSdk();
            UILogView.Log("Applovin Initialized");
        }
        catch (Exception e)
        {
            UILogView.LogError("Applovin initialized: "+e.Message);
        }
    }
}

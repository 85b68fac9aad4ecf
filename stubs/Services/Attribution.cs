// Stand-in for the AppLovin, AppsFlyer and Tapstream SDKs: each call is written to the log.
using UnityEngine;

public static class AppLovin
{
    public static void InitializeSdk()
    {
        Debug.Log("[AppLovin] InitializeSdk");
    }
}

public static class AppsFlyer
{
    public static void init(string devKey)
    {
        Debug.Log("[AppsFlyer] init " + devKey);
    }

    public static void setAppID(string appId)
    {
        Debug.Log("[AppsFlyer] setAppID " + appId);
    }

    public static void setIsDebug(bool isDebug)
    {
        Debug.Log("[AppsFlyer] setIsDebug " + isDebug);
    }

    public static void loadConversionData(string callbackObject)
    {
        Debug.Log("[AppsFlyer] loadConversionData " + callbackObject);
    }
}

public static class Tapstream
{
    public class Config
    {
    }

    /// <summary>
    /// The developerSecret and config arguments are ignored here, while the real Tapstream SDK
    /// needs them to create its tracker.
    /// </summary>
    public static void Create(string accountName, string developerSecret, Config config)
    {
        Debug.Log("[Tapstream] Create " + accountName);
    }
}

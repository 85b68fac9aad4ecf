/*
 * Starts Tapstream attribution once at Start with the inspector account name and developer secret,
 * and logs success or any exception instead of throwing it.
 */
using System;
using UnityEngine;

public class TapStreamHelper : MonoBehaviour
{
    public string accountName = "selvitro";
    public string developerSecret = "YOUR_TAPSTREAM_DEVELOPER_SECRET";

    void Start()
    {
        try
        {
            Tapstream.Config config = new Tapstream.Config();
            Tapstream.Create(accountName, developerSecret, config);

            UILogView.Log("[Tapstream] Create: " + accountName);
        }
        catch (Exception e)
        {
            UILogView.LogError("[Tapstream] " + e.Message + "\n" + e.StackTrace);
        }
        
    }
}

using System.Collections;
using UnityEngine;

public class ConnectionHelper : MonoBehaviour
{
	public static ConnectionHelper instance;

	// Time out
	public float timeOut = 3.0f;

	// Note
	public string noInternetNotice = "Please check your internet connection...";

	public ConnectionStage stage;

	// Address probed to tell whether the internet is reachable
	public string probeUrl = "http://google.com";

	void Awake()
	{
		instance = this;
	}

	void Start()
	{
		
	}

	// Check internet connection
	public static void Check(System.Action<bool> result)
	{
		instance.StartCoroutine(instance.DoCheck(result));
	}

	// Do check
	public IEnumerator DoCheck(System.Action<bool> result)
	{
		// Set flag
		stage = ConnectionStage.IsChecking;

		// Delegate to check method available
		bool internetPossiblyAvailable;
		switch (Application.internetReachability)
		{
			case NetworkReachability.ReachableViaCarrierDataNetwork:
				internetPossiblyAvailable = true;
				break;
			case NetworkReachability.ReachableViaLocalAreaNetwork:
				internetPossiblyAvailable = true;
				break;
			default:
				internetPossiblyAvailable = false;
				break;
		}

		// Check available
		if (!internetPossiblyAvailable)
		{
			Debug.LogError("Not reachable...!");

			// Notice internet unreachable
			stage = ConnectionStage.IsDisconnected;
			result(false);
		}
		else
		{
			// Check internet connection
			yield return DoConnected(delegate(bool isConnected)
			{
				// Notice is connected
				result(isConnected);
			});	
		}
	}

	// Do check connected
	public IEnumerator DoConnected(System.Action<bool> result)
	{
		// Creates a new WWW object
		using WWW www = new WWW(probeUrl);
		Debug.LogWarning("Checking network...");

		// Set flag
		stage = ConnectionStage.IsChecking;

		// Check timeout
		float elapsedTime = 0.0f;
		while (!www.isDone)
		{
			elapsedTime += Time.deltaTime;

			if (elapsedTime >= timeOut)
			{
				stage = ConnectionStage.TimeOut;

				// Log
				UILogView.LogError("ConnectionStage: " + stage.ToString() + " time out!", false);

				// Treat time out as reachable
				result(true);

				// Break loop
				yield break;
			}

			yield return null;
		}

		// Check downloaded file correctly
		if (www.isDone && !string.IsNullOrEmpty(www.error))
		{
			stage = ConnectionStage.IsDisconnected;

			// Log
			UILogView.LogError("ConnectionStage: " + stage.ToString() + " " + www.error, false);

			// Notice internet unreachable
			result(false);
		}
		else
		{
			stage = ConnectionStage.IsConnected;

			// Log
			Debug.LogWarning("ConnectionStage: " + stage.ToString());

			// Notice has internet connection
			result(true);
		}
	}
}

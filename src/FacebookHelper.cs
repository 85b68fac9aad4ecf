/*
 * Wraps the Facebook Unity SDK behind callback-style calls for initialization, login with a
 * profile lookup, link sharing, app invites and logout. Each public operation stores the caller's
 * Action<bool> in its own field and hands an SDK callback to FB. That callback later reports true
 * or false through the stored action. Login chains steps: it initializes first if needed, asks for
 * read permissions when not logged in, then fetches the user's email through the Graph API. Only a
 * parsed, non-empty email counts as success, and it also sets isAdmin by matching emailAdminList.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.Events;

// Serializable
[System.Serializable]
public class resultData
{
	/// <summary>
	/// Filled by JsonUtility from a share or invite RawResult; only cancelled is read, and a
	/// missing key leaves it false, which counts as success.
	/// </summary>
	public bool posted;
	public bool didComplete;
	public bool cancelled;
	public string callback_id;
}

public class FacebookHelper : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so the last FacebookHelper to wake is the one callers reach.
	/// </summary>
	public static FacebookHelper instance { get; set; }
	/// <summary>
	/// When true, Start initializes the SDK and calls FB.ActivateApp once initialization succeeds.
	/// </summary>
	public bool initAtStart;

	// Delegate action
	private System.Action<bool> actionOnInitDone { get; set; }
	/// <summary>
	/// Each stored action is replaced by the next call of its operation, so only the latest caller
	/// of Login, Share or Invite hears the result.
	/// </summary>
	private System.Action<bool> actionOnLoginDone { get; set; }
	private System.Action<bool> actionOnShareDone { get; set; }
	private System.Action<bool> actionOnInviteDone { get; set; }
	private string lastResponse;

	/// <summary>
	/// accessToken is set in OnLoginDone after a successful login, and userData is set from the
	/// Graph response in OnGetUserInfoDone.
	/// </summary>
	public static AccessToken accessToken { get; set; }
	public static UserData userData { get; set; }

	// Admin
	public bool isAdmin;
	/// <summary>
	/// Matched against the Graph email by exact, case-sensitive string comparison in ValidateAdmin.
	/// </summary>
	public List<string> emailAdminList;

	void Awake()
	{
		instance = this;
	}

	void Start()
	{
		if (initAtStart)
		{
			// Init first
			Init(delegate(bool result) 
			{ 
				if(result)
				{
					FB.ActivateApp();
				}
			});
		}
	}

	// INIT
	public void Init(System.Action<bool> onInitDone)
	{
		// Stored before FB.Init so OnInitComplete can find it; when the SDK is already
		// initialized, OnInitComplete runs at once on this call.
		this.actionOnInitDone = onInitDone;

		if (!FB.IsInitialized)
		{
			FB.Init(OnInitComplete, OnHideUnity, null);
		}
		else
		{
			OnInitComplete();
		}
	}

	// On Init done
	private void OnInitComplete()
	{
		// Reports FB.IsInitialized rather than assuming success, so a failed FB.Init still reaches
		// the caller as false.
		string logMessage = string.Format("[FacebookSDK] IsLoggedIn='{0}' IsInitialized='{1}'", FB.IsLoggedIn, FB.IsInitialized);
		UILogView.Log(logMessage);

		if (this.actionOnInitDone != null)
		{
			// Check availability
			if (FB.IsInitialized)
			{
				this.actionOnInitDone(true);
			}
			else
			{
				this.actionOnInitDone(false);
			}
		}
	}

	// On hide unity
	private void OnHideUnity(bool isGameShown)
	{
		// The SDK calls this when its UI covers or uncovers the game; a timeScale of 0 freezes
		// time-based game logic meanwhile.
		if (!isGameShown)
		{
			// This pauses the game
			Time.timeScale = 0;
		}
		else
		{
			// This resumes the game
			Time.timeScale = 1;
		}

		UILogView.Log("[FacebookSDK] is game shown: " + isGameShown);
	}

	// LOGIN & RETRIEVES PROFILE PUBLIC INFO (EMAIL, FIRSTNAME, LASTNAME, GENDER, BIRTHDAY)
	public void Login(System.Action<bool> onLoginDone)
	{
		// Before initialization, Login initializes and then calls itself; on success
		// FB.IsInitialized is true, so the second pass goes on to log in. On failure the result
		// goes straight to onLoginDone and actionOnLoginDone is left as it was.
		if (!FB.IsInitialized)
		{
			// Init first
			Init(delegate(bool result) 
			{ 
				if (result)
				{
					Login(onLoginDone);
				}
				else
				{
					onLoginDone(false);
				}
			});

			return;
		}

		// Get action for standby
		this.actionOnLoginDone = onLoginDone;

		// An already logged-in user skips the permission dialog and goes straight to GetUserInfo,
		// which reports through actionOnLoginDone.
		if (FB.IsInitialized && !FB.IsLoggedIn)
		{
			List<string> permissions = new List<string>();
			permissions.Add("public_profile");
			permissions.Add("email");
			permissions.Add("user_friends");

			FB.LogInWithReadPermissions(permissions, OnLoginDone);
		}
		else
		{
			GetUserInfo();
		}
	}

	/// On Logged in done
	private void OnLoginDone(ILoginResult result)
	{
		// Success hands off to GetUserInfo and returns, so the false report below is skipped; a
		// login with no current access token falls through to false.
		if (FB.IsLoggedIn)
		{
			// AccessToken class will have session details
			accessToken = AccessToken.CurrentAccessToken;

			// Print current access token's User ID
			if (accessToken != null)
			{
				// Builds a comma list with a trailing comma, for example "public_profile,email,".
				string granted = string.Empty;

				foreach (string permission in accessToken.Permissions)
				{
					granted += permission + ",";
				}

				UILogView.Log("[Facebook] LoginCallback: " + granted);

				// Print current access token's User ID
				UILogView.Log("[Facebook] LoginCallback: " + accessToken.UserId);

				GetUserInfo();

				return;
			}
		}
		else
		{
			// Logs a null result, an error or a cancellation; a failure with none of these logs
			// nothing but is still reported as false.
			if(result == null)
			{
				UILogView.LogError("[Facebook] LoginCallback: " + result, true);
			}
			else if (!string.IsNullOrEmpty(result.Error))
			{
				UILogView.LogError("[Facebook] LoginCallback: " + result.Error, true);
			}
			else if (result.Cancelled)
			{
				UILogView.LogError("[Facebook] LoginCallback: User cancelled login", true);
			}
		}

		// Notice login done
		if (this.actionOnLoginDone != null)
		{
			this.actionOnLoginDone(false);
		}
	}

	// Contact result
	public void GetUserInfo()
	{
		try
		{
			// Asks only for the email field; an exception thrown by this call is logged, but
			// actionOnLoginDone is not invoked here.
			FB.API("me?fields=email", HttpMethod.GET, OnGetUserInfoDone);
		}
		catch(Exception e)
		{
			UILogView.LogError("[Facebook] GetUserInfo: " + e.Message, false);
		}
	}

	// Handle result
	private void OnGetUserInfoDone(IGraphResult result)
	{
		try
		{
			if (result != null && string.IsNullOrEmpty(result.Error))
			{
				// UserData is parsed from the raw JSON, and success needs its email to be
				// non-empty.
				userData = JsonUtility.FromJson<UserData>(result.RawResult);

				if (userData != null && !string.IsNullOrEmpty(userData.email))
				{
					// On success isAdmin is recomputed before the caller is told, so handlers of
					// the login callback already see the admin flag.
					UILogView.Log("[Facebook] OnGetInfoDone: Done: " + userData.email);

					// Validate admin
					this.isAdmin = ValidateAdmin(userData);

					// Notice login done
					if (this.actionOnLoginDone != null)
					{
						this.actionOnLoginDone(true);
					}

					return;
				}
				else
				{
					UILogView.LogError("[Facebook] OnGetInfoDone: Error: " + result.RawResult, false);
				}
			}
			else
			{
				if (!string.IsNullOrEmpty(result.Error))
				{
					UILogView.LogError("[Facebook] OnGetInfoDone: Error: " + result.Error, false);
				}
				else
				{
					UILogView.LogError("[Facebook] OnGetInfoDone: Cancelled: " + result.Cancelled, false);
				}
			}
		}
		catch(Exception e)
		{
			UILogView.LogError("[Facebook] OnGetInfoDone: Exception: " + e.Message, false);
		}

		// Notice login done
		if (this.actionOnLoginDone != null)
		{
			// Every path that did not return above ends here, so each Graph callback reports to
			// the login action once.
			this.actionOnLoginDone(false);
		}
	}

	// SHARE
	public void Share(System.Action<bool> onShareDone, string url, string title, string description, string urlImage)
	{
		this.actionOnShareDone = onShareDone;

		// An empty urlImage sends no photo; an invalid url makes new Uri throw here, before the
		// SDK call is made.
		FB.ShareLink(contentURL: new Uri(url), contentTitle: title, contentDescription: description, photoURL: string.IsNullOrEmpty(urlImage) ? null : new Uri(urlImage), callback: OnShareDone);
	}

	// Callback invoked when a share operation is complete.
	private void OnShareDone(IShareResult result)
	{
		try
		{
			if (result != null && string.IsNullOrEmpty(result.Error))
			{
				UILogView.Log("[Facebook] OnShareDone: Done: " + result.RawResult);

				// A parsed result that is not cancelled reports true; a cancelled one leaves the
				// try block and reports false below.
				resultData resultData = JsonUtility.FromJson<resultData>(result.RawResult);

				if (resultData != null)
				{
					// Check share result
					if (!resultData.cancelled)
					{
						// Invoke result
						if (this.actionOnShareDone != null)
						{
							this.actionOnShareDone(true);
						}

						return;
					}
				}
			}
			else
			{
				if (!string.IsNullOrEmpty(result.Error))
				{
					UILogView.LogError("[Facebook] OnShareDone: Error: " + result.Error, false);
				}
				else
				{
					UILogView.LogError("[Facebook] OnShareDone: Cancelled: " + result.Cancelled, false);
				}
			}
		}
		catch(Exception e)
		{
			UILogView.LogError("[Facebook] OnShareDone: Exception: " + e.Message, false);
		}

		// Notice share done
		if (this.actionOnShareDone != null)
		{
			this.actionOnShareDone(false);
		}
	}

	// INVITE FRIENDS USING APP
	public void Invite(System.Action<bool> onInviteDone)
	{
		// The callback is stored before the invite dialog opens, and OnInviteDone reports through
		// it the same way OnShareDone does.
		this.actionOnInviteDone = onInviteDone;

		// https://developers.facebook.com/docs/unity/reference/current/FB.Mobile.AppInvite
		FB.Mobile.AppInvite(new System.Uri("https://fb.me/YOUR_APP_LINK_ID"), null, OnInviteDone);
	}

	// Callback invoked when an App Invite call is complete.
	private void OnInviteDone(IAppInviteResult result)
	{
		try
		{
			if (result != null && string.IsNullOrEmpty(result.Error))
			{
				UILogView.Log("[Facebook] OnInviteDone: Done: " + result.RawResult);

				resultData resultData = JsonUtility.FromJson<resultData>(result.RawResult);

				if (resultData != null)
				{
					// Check invite result
					if (!resultData.cancelled)
					{
						// Invoke result
						if (this.actionOnInviteDone != null)
						{
							this.actionOnInviteDone(true);
						}

						return;
					}
				}
			}
			else
			{
				if (!string.IsNullOrEmpty(result.Error))
				{
					UILogView.LogError("[Facebook] OnInviteDone: Error: " + result.Error, false);
				}
				else
				{
					UILogView.LogError("[Facebook] OnInviteDone: Cancelled: " + result.Cancelled, false);
				}
			}
		}
		catch(Exception e)
		{
			UILogView.LogError("[Facebook] OnInviteDone: Exception: " + e.Message, false);
		}

		// Notice invite done
		if (this.actionOnInviteDone != null)
		{
			this.actionOnInviteDone(false);
		}
	}

	// LOGOUT
	public void Logout()
	{
		// isAdmin is cleared even if the SDK was never initialized; accessToken and userData keep
		// their last values.
		if (FB.IsInitialized)
		{
			if (FB.IsLoggedIn)
			{
				FB.LogOut();
			}
		}
		this.isAdmin = false;
	}

	// Validate admin
	public bool ValidateAdmin(UserData userData)
	{
		// A null userData, or an email absent from emailAdminList, gives false.
		if(userData != null && emailAdminList.Contains(userData.email))
		{
			return true;
		}

		return false;
	}
}

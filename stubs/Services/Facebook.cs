// Stand-in for the Facebook SDK: plain sign-in whose account (email) is a setting; answers on the main thread.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET
    }

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
    }

    public interface ILoginResult : IResult { }

    public interface IGraphResult : IResult { }

    public interface IShareResult : IResult { }

    public interface IAppInviteResult : IResult { }

    class Result : ILoginResult, IGraphResult, IShareResult, IAppInviteResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public string RawResult { get; set; }
    }

    public class AccessToken
    {
        internal string email;

        public static AccessToken CurrentAccessToken { get; internal set; }

        public string UserId { get; internal set; }
        public string TokenString { get; internal set; }
        public IEnumerable<string> Permissions { get; internal set; }
    }

    public static class FB
    {
        // One token per account email, kept for the process (Firebase's credential sign-in reads it back).
        static readonly Dictionary<string, AccessToken> tokens = new Dictionary<string, AccessToken>(StringComparer.OrdinalIgnoreCase);

        // Stand-in setting: the email of the account that Facebook login signs in.
        public static string AccountEmail { get; set; } = Environment.GetEnvironmentVariable("FB_ACCOUNT_EMAIL") ?? "player@example.com";

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        /// <summary>
        /// No app ID is needed, and onHideUnity and authResponse are ignored, whereas the real SDK
        /// calls onHideUnity when Facebook's own UI covers the game.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            MainThread.Post(() =>
            {
                IsInitialized = true;
                if (onInitComplete != null)
                    onInitComplete();
            });
        }

        public static void ActivateApp()
        {
            Debug.Log("[Facebook] ActivateApp");
        }

        /// <summary>
        /// AccountEmail is signed in with no dialog, and every requested permission is granted, so
        /// no cancel or decline ever comes back, unlike the real SDK, which shows Facebook's login
        /// screen.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            var email = AccountEmail;
            var granted = permissions == null ? new List<string>() : permissions.ToList();
            Answer(callback, () =>
            {
                AccessToken token;
                lock (tokens)
                {
                    if (!tokens.TryGetValue(email, out token))
                        tokens[email] = token = new AccessToken { email = email, UserId = (100000000000001L + tokens.Count).ToString(), TokenString = "EAA" + Guid.NewGuid().ToString("N") };
                }
                token.Permissions = granted;
                AccessToken.CurrentAccessToken = token;
                Debug.Log("[Facebook] Logged in: " + email);
                return new Result { RawResult = JsonConvert.SerializeObject(new { user_id = token.UserId, access_token = token.TokenString, permissions = granted }) };
            });
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
            Debug.Log("[Facebook] Logged out");
        }

        // Graph queries on "me" answer the logged-in account's id and email as JSON.
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            Answer(callback, () =>
            {
                var token = AccessToken.CurrentAccessToken;
                if (token == null)
                    return new Result { Error = "An active access token must be used to query information about the current user." };
                // The method and formData arguments are ignored, and any path other than me gives
                // an error, whereas the real FB.API sends any Graph request to Facebook.
                if (query == null || !query.TrimStart('/').StartsWith("me"))
                    return new Result { Error = "Unsupported query: " + query };
                return new Result { RawResult = JsonConvert.SerializeObject(new { email = token.email, id = token.UserId }) };
            });
        }

        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            Debug.Log("[Facebook] ShareLink: " + contentURL + " " + contentTitle);
            // A completed post is reported with no share dialog, so a cancel is never seen, while
            // the real SDK lets the player close the dialog without posting.
            Answer(callback, () => Posted());
        }

        internal static Result Posted()
        {
            return new Result { RawResult = JsonConvert.SerializeObject(new { posted = true, didComplete = true, cancelled = false, callback_id = "1" }) };
        }

        internal static void Answer<T>(FacebookDelegate<T> callback, Func<Result> answer) where T : IResult
        {
            MainThread.Post(() =>
            {
                var result = answer();
                if (callback != null)
                    callback((T)(IResult)result);
            });
        }

        internal static string EmailOfToken(string tokenString)
        {
            lock (tokens)
                return tokens.Values.Where(t => t.TokenString == tokenString).Select(t => t.email).FirstOrDefault();
        }

        public static class Mobile
        {
            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
            {
                Debug.Log("[Facebook] AppInvite: " + appLinkUrl);
                Answer(callback, () => Posted());
            }
        }
    }
}

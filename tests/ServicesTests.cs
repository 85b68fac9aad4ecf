/*
 * Exercises the game's service code (content database, email and Facebook sign-in, rewarded and
 * skippable videos, banners, store and mail links, screenshot sharing, attribution start-up and
 * analytics) through GameHarness. Coroutines are started on GameUIManager's instance and advanced
 * frame by frame until they finish, so every test using Drive starts the game first. Many checks
 * read the messages Unity logs, captured into one shared list that tests clear before the step
 * they inspect. Static switches such as FirebaseApp.ResponseDelay and Advertisement.Ready are
 * restored in finally blocks so later tests see their normal values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Facebook.Unity;
using Firebase;
using Firebase.Auth;
using UnityEngine;
using UnityEngine.Advertisements;
using ValuePotion;
using Xunit;

public class ServicesTests
{
    /// <summary>
    /// Shared by every test in the class and only touched under a lock on itself.
    /// </summary>
    static readonly List<string> log = new List<string>();

    static ServicesTests()
    {
        // Subscribing in the static constructor adds the handler once, however many tests run.
        Application.logMessageReceived += (m, s, t) => { lock (log) log.Add(m); };
    }

    /// <summary>
    /// Matches by prefix so a caller can check a message whose tail varies, such as the process
    /// value in a game over event.
    /// </summary>
    internal static bool Logged(string start)
    {
        lock (log) return log.Any(l => l.StartsWith(start));
    }

    internal static void Drive(IEnumerator routine)
    {
        // Set by the wrapper coroutine once the routine has run to its end.
        var done = false;
        GameUIManager.instance.StartCoroutine(Then(routine, () => done = true));
        // Fails the test if the routine has not ended within 15 simulated seconds.
        Assert.True(GameHarness.RunUntil(() => done, 15));
    }

    static IEnumerator Then(IEnumerator routine, Action end)
    {
        // Yielding the nested enumerator makes Unity run it to completion before end is called.
        yield return routine;
        end();
    }

    internal static void Login(string email)
    {
        // Logging out first clears any earlier session so the next sign-in starts from scratch.
        GameHarness.Tap("Facebook Logout");
        // Cleared so the wait below only succeeds on user data from this login.
        FacebookHelper.userData = null;
        // The email the next Facebook login reports, which decides staff status in the Facebook
        // test.
        FB.AccountEmail = email;
        GameHarness.Tap("Sign In");
        Assert.True(GameHarness.RunUntil(() => FacebookHelper.userData != null, 5));
    }

    static PopupGameOver Over => GameUIManager.instance.popupGameOver;

    static void Die()
    {
        // A game over raises the stage's totalPlay, so its value before the tap marks when the run
        // has ended.
        var plays = GameUIManager.curStage.totalPlay;
        GameHarness.Tap("Touch Panel");
        Assert.True(GameHarness.RunUntil(() => GameUIManager.curStage.totalPlay > plays, 15));
    }

    static void Database(string json)
    {
        // A fresh folder, then its contents.json (the path databaseUrl names) is overwritten;
        // callers follow with Start(false) so this file is kept.
        GameHarness.NewFolder();
        File.WriteAllText(GameScenes.settings["databaseUrl"], json);
    }

    [Fact] // The database calls write (with its speed and camera), read and remove a track; the config is read at the start
    public void DatabaseCallsSetGetAndRemoveContent()
    {
        Database("{\"config\":{\"lifeMax\":7}}");
        GameHarness.Start(false);
        Assert.Equal(FirebaseStatus.Initialized, FirebaseHelper.status);
        // lifeMax 7 from the written config shows the config was read during start-up.
        Assert.Equal(7, GameUIManager.GetMaxLife());
        var track = new Track() { index = 5, id = "t5", name = "Five", urlAudio = "http://127.0.0.1/a", urlMidi = "http://127.0.0.1/m", speed = 0.2f, smoothCam = 3 };
        var statuses = new List<FirebaseStatus>();
        List<Track> read = null, after = null;
        Drive(FirebaseHelper.SetGameContent(track, (s, m) => statuses.Add(s)));
        // This first read records no status; only the returned list is kept.
        Drive(FirebaseHelper.GetGameContents((t, s) => read = t, FirebaseHelper.instance.gameContent));
        Drive(FirebaseHelper.RemoveGameContent(track, (s, m) => statuses.Add(s)));
        Drive(FirebaseHelper.GetGameContents((t, s) => { after = t; statuses.Add(s); }, FirebaseHelper.instance.gameContent));
        // Set and remove complete; the final read, with the track gone, reports IsCanceled and
        // returns no list.
        Assert.Equal(new[] { FirebaseStatus.IsCompleted, FirebaseStatus.IsCompleted, FirebaseStatus.IsCanceled }, statuses.ToArray());
        var five = read.Single(t => t.id == "t5");
        Assert.Equal(("Five", 0.2f, 3), (five.name, five.speed, five.smoothCam));
        Assert.Null(after);
    }

    [Fact] // A database answer slower than timeOut ends the call with TimeOut
    public void DatabaseCallTimesOut()
    {
        GameHarness.Start();
        var statuses = new List<FirebaseStatus>();
        // A one-second limit against a two-second reply delay forces the time-out.
        FirebaseHelper.instance.timeOut = 1;
        FirebaseApp.ResponseDelay = 2;
        try
        {
            Drive(FirebaseHelper.GetGameConfig((c, s) => statuses.Add(s)));
            Assert.Equal(new[] { FirebaseStatus.TimeOut }, statuses.ToArray());
        }
        finally
        {
            FirebaseApp.ResponseDelay = 0;
            // Runs past the rest of the delayed reply so it lands before the next test.
            GameHarness.Run(1.5f);
        }
    }

    [Fact] // Email create + sign-in, an existing email signs in, a wrong password, a bad Facebook token, sign-out
    public void EmailSignInAndItsErrors()
    {
        GameHarness.Start();
        // A new random address each run, so the first SignIn has to create the account.
        var email = Guid.NewGuid().ToString("N") + "@example.com";
        FirebaseUser user = null, again = null, wrong = null, right = null;
        var statuses = new List<FirebaseStatus>();
        Drive(FirebaseHelper.SignIn(email, "secret1", u => user = u));
        // The same email again signs in to the account just made, hence the matching UserId below.
        Drive(FirebaseHelper.SignIn(email, "secret1", u => again = u));
        Drive(FirebaseHelper.DoSignInWithEmail(email, "wrong", (u, s) => { wrong = u; statuses.Add(s); }));
        Drive(FirebaseHelper.DoSignInWithEmail(email, "secret1", (u, s) => right = u));
        Drive(FirebaseHelper.DoSignInWithFacebook("expired", (u, s) => statuses.Add(s)));
        Assert.NotNull(user);
        Assert.Equal(user.UserId, again.UserId);
        Assert.Null(wrong);
        Assert.Equal(user.UserId, right.UserId);
        // One IsFaulted from the wrong password and one from the bad Facebook token.
        Assert.Equal(new[] { FirebaseStatus.IsFaulted, FirebaseStatus.IsFaulted }, statuses.ToArray());
        FirebaseHelper.SignOut();
        Assert.Null(FirebaseAuth.DefaultInstance.CurrentUser);
    }

    [Fact] // Facebook init at the start; Sign In: login, staff check (unpublished track listed), Firebase credential sign-in; share, invite, logout (staff and Firebase signed out, unpublished track gone)
    public void FacebookSignInShareInviteLogout()
    {
        FB.LogOut();
        // Marks Facebook as not initialised so the game's start has to initialise it again.
        typeof(FB).GetProperty("IsInitialized").SetValue(null, false);
        // Cleared so the ActivateApp line checked below comes from this start.
        lock (log) log.Clear();
        // A track present only in the database, listed for staff and hidden from other players.
        Database("{\"contents_v4\":{\"h\":{\"id\":\"h\",\"index\":3,\"name\":\"Hidden Song\"}}}");
        GameHarness.Start(false);
        Assert.True(FB.IsInitialized && Logged("[Facebook] ActivateApp"));
        Login("staff@example.com");
        Assert.True(FacebookHelper.instance.isAdmin);
        // The hidden track's name on screen shows the staff check succeeded.
        Assert.True(GameHarness.RunUntil(() => GameHarness.Screen().Contains("Hidden Song"), 3));
        Assert.True(GameHarness.RunUntil(() => Logged("[SignIn] IsCompleted "), 2));
        GameHarness.Tap("Facebook Share");
        GameHarness.Tap("Facebook Invite");
        GameHarness.Run(0.1f);
        Assert.True(Logged("[Share] True") && Logged("[Invite] True"));
        GameHarness.Tap("Facebook Logout");
        Assert.False(FB.IsLoggedIn || FacebookHelper.instance.isAdmin);
        Assert.Null(FirebaseAuth.DefaultInstance.CurrentUser);
        // After logout the unpublished track has to leave the screen again.
        Assert.True(GameHarness.RunUntil(() => !GameHarness.Screen().Contains("Hidden Song"), 3));
        Login("player@example.com");
        Assert.False(FacebookHelper.instance.isAdmin);
    }

    [Fact] // A rewarded video pauses time and audio while it shows; its finished event gives the lives
    public void RewardedVideoPausesTheGameThenRewards()
    {
        GameHarness.Start();
        // Zero lives so the reward shows as the change to 15.
        GameUIManager.userData.currentLife = 0;
        GameHarness.Tap("Get Lifes");
        GameHarness.Tap("Watch Ad");
        GameHarness.Run(0.2f);
        // While the video shows, time is stopped and audio paused.
        Assert.True(Advertisement.isShowing && Time.timeScale == 0 && AudioListener.pause);
        Assert.Equal("Checking video...", GameHarness.Text("Toast Text"));
        // Time resuming marks the video as finished.
        Assert.True(GameHarness.RunUntil(() => Time.timeScale == 1, 3));
        Assert.False(AudioListener.pause);
        Assert.Equal(15, GameUIManager.userData.currentLife);
        Assert.Null(GameHarness.Find("Toast Text", 0, false));
    }

    [Fact] // No ad ready: the failed event, no reward, time and audio resumed, a retry notice
    public void NotReadyVideoFails()
    {
        GameHarness.Start();
        var failed = false;
        GameHarness.Tap("Get Lifes");
        // The listener is added before Ready is switched off so the failure is caught.
        GameHarness.Find("Watch Ad").GetComponent<PresentAdReward>().OnFailedEvent.AddListener(() => failed = true);
        Advertisement.Ready = false;
        try
        {
            GameHarness.Tap("Watch Ad");
            GameHarness.Run(1.2f);
        }
        finally
        {
            // Restored even if the tap throws, since later tests expect ads to be ready.
            Advertisement.Ready = true;
        }
        Assert.True(failed && !ZenAdManager.instance.isCheckingAd);
        // Lives stay at 15, so no reward was given.
        Assert.Equal(15, GameUIManager.userData.currentLife);
        Assert.True(Time.timeScale == 1 && !AudioListener.pause);
        Assert.Equal("Oops...! Video is not ready, try again...", GameHarness.Text("Toast Text"));
    }

    [Fact] // The skippable video plays at the game over that brings dieCount to the config's countDieToShowAds, and resets it
    public void SkippableVideoAfterConfiguredDeaths()
    {
        // Two deaths trigger the skippable video.
        Database("{\"config\":{\"countDieToShowAds\":2}}");
        GameHarness.Start(false);
        GameHarness.PlayFirstStage();
        Die();
        // The first death only counts; no video shows.
        Assert.True(Over.dieCount == 1 && !Advertisement.isShowing);
        GameHarness.Tap("Restart");
        Die();
        Assert.True(Over.dieCount == 2 && Advertisement.isShowing);
        Assert.True(GameHarness.RunUntil(() => !Advertisement.isShowing && Time.timeScale == 1, 3));
        // The counter goes back to zero once the video has played.
        Assert.Equal(0, Over.dieCount);
    }

    [Fact] // A banner container pops its ads in order; a banner made from one attaches, detaches, and detaches when destroyed
    public void ValuePotionBanners()
    {
        GameHarness.NewFolder();
        var container = new AdContainer("main", new[] { 7, 8 });
        Assert.Equal(7, container.PopAd().itemId);
        var ad = container.PopAd();
        // After 7 and 8 the container is empty and further pops return null.
        Assert.True(container.isAdEmpty() && container.PopAd() == null);
        var scene = new GameObject("Scene").AddComponent<DontDestroy>();
        // The banner lives on the given component's object and carries the popped ad 8.
        var banner = BannerView.CreateOn(scene, ad, new BannerPosition(BannerAlign.Bottom, 4));
        Assert.True(banner.gameObject == scene.gameObject && banner.GetAdItem().itemId == 8);
        banner.Attach();
        Assert.Contains(banner, ValuePotionManager.AttachedBannerViews);
        banner.Detach();
        Assert.DoesNotContain(banner, ValuePotionManager.AttachedBannerViews);
        banner.Attach();
        UnityEngine.Object.Destroy(scene.gameObject);
        // Unity destroys objects at the end of a frame, so a frame has to run before the banner
        // leaves the attached list.
        GameHarness.Run(0.1f);
        Assert.DoesNotContain(banner, ValuePotionManager.AttachedBannerViews);
    }

    [Fact] // Rate opens the store page, Feedback a mail with device info, Share writes the screenshot (at the frame's end) behind a loading toast
    public void RateFeedbackAndShareScreenshot()
    {
        GameHarness.Start();
        GameHarness.Tap("Rate");
        Assert.Equal("http://play.google.com/store/apps/details?id=com.game.app", Application.lastOpenedURL);
        GameHarness.Tap("Feedback");
        Assert.StartsWith("mailto:feedback@mail.example?cc=support@mail.example&subject=Feedback%20from%20" + Application.productName + "&body=", Application.lastOpenedURL);
        Assert.Contains("Device%20Model", Application.lastOpenedURL);
        GameUIManager.instance.Share();
        var file = Path.Combine(Application.persistentDataPath, "screenshot.png");
        // The screenshot is only written once a frame ends.
        Assert.False(File.Exists(file));
        GameHarness.Run(GameHarness.FrameTime);
        Assert.True(File.Exists(file));
        Assert.Equal("Creating screenshot to share...", GameHarness.Text("Toast Text"));
        // The loading toast is gone after about a second.
        GameHarness.Run(1.1f);
        Assert.Null(GameHarness.Find("Toast Text", 0, false));
    }

    [Fact] // AppsFlyer, Tapstream and AppLovin start with the game
    public void AttributionStartsWithTheGame()
    {
        // Cleared before start so every expected line must come from this start.
        lock (log) log.Clear();
        GameHarness.Start();
        foreach (var line in new[] { "[AppsFlyer] init", "[AppsFlyer] setAppID com.game.app", "[AppsFlyer] loadConversionData StartUp", "[Tapstream] Create selvitro", "[AppLovin] InitializeSdk" })
        {
            Assert.True(Logged(line), line);
        }
    }

    [Fact] // Unlock-ad, start, finish, game over, click and content-load events reach Analytics
    public void GameEventsReachAnalytics()
    {
        GameHarness.Start();
        // Cleared after start so only events from the taps below count.
        lock (log) log.Clear();
        GameHarness.Tap("Stage", 1);
        // The second card is locked, so tapping it offers an unlock ad for Night Drive.
        Assert.True(Logged("[Analytics] ShowAd_ToUnlock {\"stage\":\"Night Drive\",\"action\":\"Show\"}"));
        GameHarness.Tap("Close");
        GameHarness.PlayFirstStage();
        Die();
        Assert.True(Logged("[Analytics] Start {\"stage\":\"First Light\"}") && Logged("[Analytics] Finish {\"stage\":\"First Light\",\"rank\":0}"));
        // A prefix check, since the process value after rank varies.
        Assert.True(Logged("[Analytics] First Light {\"event\":\"Show\",\"rank\":0,\"process\":"));
        // An audio URL that cannot be read makes the content load fail and report an Error event
        // under the current stage's name.
        Drive(GameUIManager.instance.GetContent<AudioClip>(new Track() { id = "gone", urlAudio = "file:///nowhere/gone" }, (c, s) => { }, true, 0, 1));
        Assert.True(Logged("[Analytics] First Light {\"status\":\"Error\""));
        GameHarness.Tap("Back");
        GameHarness.Tap("Reset Data");
        // Reset Data asks for confirmation, and OK fires the click event.
        GameHarness.Tap("OK");
        Assert.True(GameHarness.RunUntil(() => Logged("[Analytics] Reset PlayerData {\"event\":\"Click\"}"), 2));
    }
}

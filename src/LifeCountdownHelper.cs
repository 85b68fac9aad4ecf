/*
 * Keeps the life counter on screen and ticks its timers once a second. GameUIManager.userData
 * holds the state: a life count, a per-life refill countdown and an infinite-life countdown, both
 * timers in seconds. The coroutine started in Start decrements whichever timer is active. The
 * static AddLife, ReduceLife and InfiniteLife change the counts, and the first two refresh the
 * text through the instance set in Awake.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LifeCountdownHelper : MonoBehaviour
{
    public static readonly string lifeFormat = "{0}/{1}";

    public static LifeCountdownHelper instance;

    public Text lifeText;

    public void UpdateLifeText()
    {
        try
        {
            string countdownText = string.Empty;
            if (GameUIManager.userData != null)
            {
                if (GameUIManager.userData.infinityLifeCountDown > 0)
                {
                    // Splits seconds into hours, minutes and seconds, so 3725 shows as 01:02:05
                    // under the 999+ label, which replaces the life count while infinite life
                    // lasts.
                    string hours = (GameUIManager.userData.infinityLifeCountDown / 3600).ToString("00");
                    string minutes = (GameUIManager.userData.infinityLifeCountDown / 60 % 60).ToString("00");
                    string seconds = (GameUIManager.userData.infinityLifeCountDown % 60).ToString("00");
                    countdownText = "\n<size=16>" + hours + ":" + minutes + ":" + seconds + "</size>";
                    lifeText.text = "999+" + countdownText;
                    return;
                }
                if (GameUIManager.userData.currentLifeCountDown != 0)
                {
                    // Shows the refill timer as minutes and seconds, so 125 gives 02:05, appended
                    // below the current/max count in smaller rich-text type.
                    string minutes = (GameUIManager.userData.currentLifeCountDown / 60).ToString("00");
                    string seconds = (GameUIManager.userData.currentLifeCountDown % 60).ToString("00");
                    countdownText = "\n<size=16>" + minutes + ":" + seconds + "</size>";
                }
                lifeText.text = string.Format(lifeFormat, GameUIManager.userData.currentLife, GameUIManager.GetMaxLife()) + countdownText;
            }
        }
        catch (Exception ex)
        {
            Debug.Log("LifeCountdownHelper/UpdateLifeText: " + ex.Message + " at " + ex.StackTrace);
        }
    }

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        StartCoroutine(CountdownUpdate());
    }

    public static void InfiniteLife()
    {
        GameUIManager.userData.currentLife = 15;
        GameUIManager.userData.currentLifeCountDown = 0;
        // Adds to any remaining infinite time, so two calls stack their hours.
        GameUIManager.userData.infinityLifeCountDown += (long)TimeSpan.FromHours(GameUIManager.GetHoursInfinityLife()).TotalSeconds;
    }

    public static void AddLife(int life)
    {
        int maxLife = GameUIManager.GetMaxLife();
        GameUIManager.userData.currentLife += life;
        // Reaching the cap stops the refill timer. Only a single-life gain is clamped to the max,
        // so larger gains can leave currentLife above it.
        if (GameUIManager.userData.currentLife >= maxLife)
        {
            if (life == 1)
            {
                GameUIManager.userData.currentLife = maxLife;
            }
            GameUIManager.userData.currentLifeCountDown = 0;
        }
        instance.UpdateLifeText();
    }

    public static void ReduceLife()
    {
        // Nothing is taken during infinite life or at zero lives. Losing a life starts the refill
        // timer only if none is running, so an active timer keeps its remaining time.
        if (GameUIManager.userData.infinityLifeCountDown <= 0 && GameUIManager.userData.currentLife > 0)
        {
            GameUIManager.userData.currentLife--;
            if (GameUIManager.userData.currentLifeCountDown == 0 && GameUIManager.userData.currentLife < GameUIManager.GetMaxLife())
            {
                GameUIManager.userData.currentLifeCountDown = GameUIManager.GetTimePerLife();
            }
        }
        instance.UpdateLifeText();
    }

    private IEnumerator CountdownUpdate()
    {
        // Waits frame by frame until user data exists before counting.
        while (GameUIManager.userData == null)
            yield return null;
        while (true)
        {
            if (GameUIManager.instance == null || GameUIManager.userData == null)
            {
                yield return new WaitForSeconds(1f);
                UpdateLifeText();
                continue;
            }
            // Infinite time is spent first; the refill timer does not move while it lasts.
            if (GameUIManager.userData.infinityLifeCountDown > 0)
            {
                GameUIManager.userData.infinityLifeCountDown--;
                UpdateLifeText();
                yield return new WaitForSeconds(1f);
            }
            else if (GameUIManager.userData.currentLifeCountDown > 0)
            {
                GameUIManager.userData.currentLifeCountDown--;
                if (GameUIManager.userData.currentLifeCountDown == 0)
                {
                    // The last refill second grants a life through AddLife, which also refreshes
                    // the text.
                    AddLife(1);
                }
                else
                {
                    UpdateLifeText();
                }
                yield return new WaitForSeconds(1f);
            }
            else
            {
                // No timer is running: a new refill period starts if lives are below the max, and
                // the loop checks again next frame.
                GameUIManager.userData.currentLifeCountDown = 0;
                if (GameUIManager.userData.currentLife < GameUIManager.GetMaxLife())
                {
                    GameUIManager.userData.currentLifeCountDown = GameUIManager.GetTimePerLife();
                }
                yield return 0;
            }
            yield return 0;
        }
    }
}

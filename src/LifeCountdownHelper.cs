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
            string empty = string.Empty;
            if (GameUIManager.userData != null)
            {
                if (GameUIManager.userData.infinityLifeCountDown > 0)
                {
                    string text = (GameUIManager.userData.infinityLifeCountDown / 3600).ToString("00");
                    string text2 = (GameUIManager.userData.infinityLifeCountDown / 60 % 60).ToString("00");
                    string text3 = (GameUIManager.userData.infinityLifeCountDown % 60).ToString("00");
                    empty = "\n<size=16>" + text + ":" + text2 + ":" + text3 + "</size>";
                    lifeText.text = "999+" + empty;
                    return;
                }
                if (GameUIManager.userData.currentLifeCountDown != 0)
                {
                    string text4 = (GameUIManager.userData.currentLifeCountDown / 60).ToString("00");
                    string text5 = (GameUIManager.userData.currentLifeCountDown % 60).ToString("00");
                    empty = "\n<size=16>" + text4 + ":" + text5 + "</size>";
                }
                lifeText.text = string.Format(lifeFormat, GameUIManager.userData.currentLife, GameUIManager.GetMaxLife()) + empty;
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
        long num = 0L;
        num = (long)TimeSpan.FromHours(GameUIManager.GetHoursInfinityLife()).TotalSeconds;
        GameUIManager.userData.infinityLifeCountDown += num;
    }

    public static void AddLife(int life)
    {
        int num = GameUIManager.GetMaxLife();
        GameUIManager.userData.currentLife += life;
        if (GameUIManager.userData.currentLife >= num)
        {
            if (life == 1)
            {
                GameUIManager.userData.currentLife = num;
            }
            GameUIManager.userData.currentLifeCountDown = 0;
        }
        instance.UpdateLifeText();
    }

    public static void ReduceLife()
    {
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

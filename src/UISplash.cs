/*
 * Loads the named scene additively when the object starts. Activation is held back until loading
 * nears completion, and that stage fills the first loadingScale share of the bar. The bar then
 * eases toward full while the scene activates. Finally the new scene is made active and the splash
 * is hidden through anim.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;

public class UISplash : MonoBehaviour {

    public Slider loadingBar;
    public Text loadingStatus;
    public string loaddingText = "Loading";

    [Range(0,1)]
    public float loadingScale = 0.75f;

    public string nameLoadSceneAsync;

    public UIAnimation anim;
	// Use this for initialization
	void Start () {
        LoadGameScene(nameLoadSceneAsync);
	}

    public void LoadGameScene(string name)
    {
        StartCoroutine(LoadGameSceneAsync(name));
    }

    IEnumerator LoadGameSceneAsync(string name)
    {
        AsyncOperation async = SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive);
        async.allowSceneActivation = false;
        // Held loads stop at 0.9 progress, so dividing by 0.9 rescales to 0..1: progress 0.45 at
        // scale 0.75 gives 37.5.
        float scaledPerc = 100f*(loadingScale * async.progress / 0.9f);
        while (async.progress < 0.9f)
        {
            yield return null;
            scaledPerc = 100f * (loadingScale * async.progress / 0.9f);
            if(loadingBar!= null)
                loadingBar.value = scaledPerc;
            if(loadingStatus != null)
                loadingStatus.text = loaddingText + "... " + scaledPerc.ToString("F0") + "%";
        }
        async.allowSceneActivation = true;

        float perc = loadingScale;
        while (!async.isDone)
        {
            yield return null;
            // Closes 10% of the remaining gap per frame: 0.75 becomes 0.775.
            perc = Mathf.Lerp(perc, 1f, 0.1f);
            if(loadingBar != null)
                loadingBar.value = 100f * perc;
            if(loadingStatus != null)
                loadingStatus.text = loaddingText + "... " + (100f*perc).ToString("F0") + "%";
        }
        if (loadingBar != null)
        {
            // Adds one unit per frame until the bar reads 100.
            while (loadingBar.value < 100f)
            {
                yield return null;
                loadingBar.value++;
            }
        }
        if(loadingStatus != null)
            loadingStatus.text = string.Empty;
        // Runs only after isDone, once the additive scene can be found by name.
        SceneManager.SetActiveScene(SceneManager.GetSceneByName(name));
        anim.Hide();
    }
}

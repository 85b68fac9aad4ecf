// Test helpers: start the game from the splash scene as the host example does, in a fresh save
// folder and content database, run its frames, and tap, find and read objects by name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class GameHarness
{
    public const float FrameTime = 1f / 60;

    // A new save folder and database file; the settings point the game at them.
    public static string NewFolder()
    {
        Reset();
        Time.timeScale = 1;
        AudioListener.pause = false;
        var folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        Application.persistentDataPath = folder;
        GameScenes.settings = new Dictionary<string, string>
        {
            { "databaseUrl", Path.Combine(folder, "contents.json") },
            { "probeUrl", "file://" + Path.Combine(folder, "contents.json") },
        };
        File.WriteAllText(Path.Combine(folder, "contents.json"), "{}");
        return folder;
    }

    // Starts the game from the splash scene and runs until the stage list shows its cards.
    public static void Start(bool newFolder = true)
    {
        if (newFolder)
        {
            NewFolder();
        }
        else
        {
            Reset();
        }
        GameScenes.Register();
        SceneManager.LoadScene(GameScenes.Splash);
        Assert.True(RunUntil(() => Find("Stage", 0, false) != null && GameUIManager.curStageView != null, 10), "the stage list did not show");
    }

    // A program's restart: no objects, and none of the game's static state from the last run.
    static void Reset()
    {
        EngineLoop.Reset();
        GameUIManager.userData = null;
        GameUIManager.curTrack = null;
        GameUIManager.curStage = null;
        GameUIManager.curStageView = null;
        GameUIManager.newTrackUnlock = 0;
    }

    static readonly FieldInfo genThread = typeof(MapRegenaration).GetField("genThread", BindingFlags.NonPublic | BindingFlags.Instance);

    // One frame. Frames run faster than real time here, so a song being read on the map's worker
    // thread is given the real time it would have had before the frame goes on.
    static void Frame()
    {
        var map = MapRegenaration.instance;
        var thread = map == null ? null : genThread.GetValue(map) as Thread;
        if (thread != null && thread.IsAlive)
        {
            thread.Join(5000);
        }
        EngineLoop.Frame(FrameTime);
    }

    public static void Run(float seconds)
    {
        for (float t = 0; t < seconds; t += FrameTime)
        {
            Frame();
        }
    }

    public static bool RunUntil(Func<bool> condition, float seconds)
    {
        for (float t = 0; t < seconds; t += FrameTime)
        {
            if (condition())
            {
                return true;
            }
            Frame();
        }
        return condition();
    }

    public static GameObject Find(string name, int index = 0, bool required = true)
    {
        var found = UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject)
            .Where(g => (g.name == name || g.name == name + "(Clone)") && g.activeInHierarchy).ElementAtOrDefault(index);
        Assert.True(found != null || !required, "no active object named " + name);
        return found;
    }

    // A player's tap on an object: pointer down, up and click, as the host example sends them.
    public static void Tap(string name, int index = 0)
    {
        var target = Find(name, index);
        var data = new PointerEventData(null);
        ExecuteEvents.Execute(target, data, ExecuteEvents.pointerDownHandler);
        ExecuteEvents.Execute(target, data, ExecuteEvents.pointerUpHandler);
        ExecuteEvents.Execute(target, data, ExecuteEvents.pointerClickHandler);
    }

    public static string Text(string name, int index = 0)
    {
        var go = Find(name, index, false);
        return go == null ? null : go.GetComponent<Text>().text;
    }

    // Every active text on the screen, one line each, as the host example prints them.
    public static string Screen()
    {
        return string.Join("\n", UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.isActiveAndEnabled && !string.IsNullOrEmpty(t.text)).Select(t => t.name + ": " + t.text));
    }

    // Taps the first stage card and runs until the road is built and the touch panel waits.
    public static void PlayFirstStage()
    {
        Tap("Stage");
        Assert.True(RunUntil(() => MapRegenaration.instance.player.isCanTouch && !MapRegenaration.instance.isLoading, 15), "the stage did not load: " + Screen());
    }
}

// The host example: registers the game's two scenes, loads the splash scene, runs frames at 60 a
// second paced to real time, and reads lines from standard input to act as the player:
//   tap NAME [N]   click / flip / press the N-th active object named NAME (a Button, a Toggle, an EventTrigger)
//   type NAME TEXT put TEXT into the InputField named NAME (NAME may be several words: the longest
//                  leading words that name an active InputField)
//   wait SECONDS   let the game run
//   screen         print each active Text and InputField with its object's name
//   quit           stop (so does the end of the input)
// Settings come from a file of KEY=VALUE lines (first argument, default host/game.settings):
// persistentDataPath, databaseUrl, probeUrl, staffEmails, facebookEmail, characterIndex. The game's log goes to
// standard error, the screen to standard output.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    const float FrameTime = 1f / 60;

    public static int Main(string[] args)
    {
        var screen = Console.Out;
        Console.SetOut(Console.Error);
        var file = args.Length > 0 ? args[0] : "host/game.settings";
        foreach (var line in File.Exists(file) ? File.ReadAllLines(file) : new string[0])
        {
            var kv = line.Split(new[] { '=' }, 2);
            if (kv.Length == 2 && !line.TrimStart().StartsWith("#"))
            {
                GameScenes.settings[kv[0].Trim()] = kv[1].Trim();
            }
        }
        if (GameScenes.settings.TryGetValue("persistentDataPath", out var save))
        {
            Application.persistentDataPath = Path.GetFullPath(save);
        }
        if (GameScenes.settings.TryGetValue("facebookEmail", out var email))
        {
            FB.AccountEmail = email;
        }

        var input = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                input.Add(line);
            }
            input.CompleteAdding();
        }) { IsBackground = true }.Start();

        GameScenes.Register();
        SceneManager.LoadScene(GameScenes.Splash);
        var clock = Stopwatch.StartNew();
        double next = 0, resumeAt = 0;
        while (true)
        {
            EngineLoop.Frame(FrameTime);
            next += FrameTime;
            var ahead = next - clock.Elapsed.TotalSeconds;
            if (ahead > 0)
            {
                Thread.Sleep(TimeSpan.FromSeconds(ahead));
            }
            if (next < resumeAt)
            {
                continue;
            }
            if (input.IsCompleted)
            {
                return 0;
            }
            if (!input.TryTake(out var command))
            {
                continue;
            }
            var words = command.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                continue;
            }
            switch (words[0])
            {
                case "tap":
                    var n = 0;
                    var numbered = words.Length > 2 && int.TryParse(words.Last(), out n);
                    Tap(string.Join(" ", words.Skip(1).Take(words.Length - (numbered ? 2 : 1))), numbered ? n : 0);
                    break;
                case "type":
                    var fields = UnityEngine.Object.FindObjectsOfType<InputField>().Where(f => f.isActiveAndEnabled).Select(f => f.name).ToList();
                    var k = words.Length - 1;
                    while (k > 1 && !fields.Contains(string.Join(" ", words, 1, k)))
                    {
                        k--;
                    }
                    Type(string.Join(" ", words, 1, k), string.Join(" ", words.Skip(1 + k)));
                    break;
                case "wait":
                    resumeAt = next + (words.Length > 1 ? double.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture) : 1);
                    break;
                case "screen":
                    Print(screen);
                    break;
                case "quit":
                    return 0;
                default:
                    screen.WriteLine("? " + command);
                    break;
            }
        }
    }

    static GameObject Find(string name, int index)
    {
        var found = UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(g => (g.name == name || g.name == name + "(Clone)") && g.activeInHierarchy).ElementAtOrDefault(index);
        if (found == null)
        {
            Console.Out.WriteLine("[Host] no active object named '" + name + "' #" + index);
        }
        return found;
    }

    static void Tap(string name, int index)
    {
        var target = Find(name, index);
        if (target != null)
        {
            var data = new PointerEventData(null);
            ExecuteEvents.Execute(target, data, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(target, data, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(target, data, ExecuteEvents.pointerClickHandler);
        }
    }

    static void Type(string name, string text)
    {
        var field = Find(name, 0);
        if (field != null && field.GetComponent<InputField>() != null)
        {
            field.GetComponent<InputField>().text = text;
        }
    }

    static void Print(TextWriter screen)
    {
        screen.WriteLine("--- screen at " + Time.unscaledTime.ToString("0.0") + " s ---");
        foreach (var text in UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.isActiveAndEnabled && !string.IsNullOrEmpty(t.text)))
        {
            screen.WriteLine(text.name + ": " + text.text.Replace("\n", " | "));
        }
        foreach (var field in UnityEngine.Object.FindObjectsOfType<InputField>().Where(f => f.isActiveAndEnabled))
        {
            screen.WriteLine(field.name + ": " + field.text.Replace("\n", " | "));
        }
        screen.Flush();
    }
}

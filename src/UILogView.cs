// The game's log: writes through Debug and, in debug mode, keeps the latest lines for an on-screen log view.
using System.Collections.Generic;
using UnityEngine;

public static class UILogView
{
    public static bool isDebugMode = true;
    public static int maxLines = 200;
    public static readonly List<string> lines = new List<string>();

    // keep false: written to the log only, never kept for the view.
    public static void Log(string message, bool isWarning = false, bool keep = true)
    {
        if (isWarning)
            Debug.LogWarning(message);
        else
            Debug.Log(message);
        if (keep && isDebugMode)
            Keep(message);
    }

    // always: kept for the view even outside debug mode.
    public static void LogError(string message, bool always = false)
    {
        Debug.LogError(message);
        if (always || isDebugMode)
            Keep(message);
    }

    static void Keep(string line)
    {
        lock (lines)
        {
            lines.Add(line);
            if (lines.Count > maxLines)
                lines.RemoveAt(0);
        }
    }
}

// Stand-in for the engine's SystemInfo and ScreenCapture (plain values, a blank screenshot) and the unused Networking namespace.
using System;
using System.IO;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceModel { get; set; } = "Stand-in Device";
        public static int systemMemorySize { get; set; } = 4096;
        public static int graphicsMemorySize { get; set; } = 1024;
        public static string graphicsDeviceName { get; set; } = "Stand-in GPU";
        public static string graphicsDeviceVendor { get; set; } = "Stand-in";
        public static string graphicsDeviceVersion { get; set; } = "OpenGL ES 3.0";
    }

    public static class ScreenCapture
    {
        // A 1x1 transparent PNG.
        static readonly byte[] blank = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=");

        // Relative names go under Application.persistentDataPath, like the engine on a phone.
        public static void CaptureScreenshot(string filename)
        {
            File.WriteAllBytes(Path.Combine(Application.persistentDataPath, filename), blank);
        }
    }
}

namespace UnityEngine.Networking
{
    internal static class Unused
    {
    }
}

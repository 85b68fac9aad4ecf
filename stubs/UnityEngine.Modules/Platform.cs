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

        // Relative names go under Application.persistentDataPath, like the engine on a phone. The engine writes
        // the file at the end of the frame; here it is written as the next frame's updates begin.
        public static void CaptureScreenshot(string filename)
        {
            string path = Path.Combine(Application.persistentDataPath, filename);
            Action write = null;
            write = () =>
            {
                EngineLoop.OnBeforeUpdate -= write;
                File.WriteAllBytes(path, blank);
            };
            EngineLoop.OnBeforeUpdate += write;
        }
    }
}

namespace UnityEngine.Networking
{
    internal static class Unused
    {
    }
}

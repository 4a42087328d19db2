// Stand-in for Unity's engine (UnityEngine): Debug, Application, Screen, SystemInfo, Handheld and LayerMask.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Log("Warning: " + message); }
        public static void LogError(object message) { Log("Error: " + message); }
        public static void LogException(Exception exception) { Log("Exception: " + exception); }
    }

    public static class Application
    {
        public static int targetFrameRate = -1;
        public static bool runInBackground;

        /// <summary>
        /// OpenURL and Quit only print a line here; Unity opens the link or quits the player.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("OpenURL " + url); }
        public static void Quit() { Console.WriteLine("Application.Quit"); }
    }

    public static class Screen
    {
        /// <summary>
        /// The screen size and dpi are fixed values here, not those of a real display.
        /// </summary>
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
        public static float dpi { get { return 160f; } }
    }

    public enum DeviceType { Desktop }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                string id = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
                return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(id))).ToLowerInvariant();
            }
        }

        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static string deviceModel { get { return RuntimeInformation.OSArchitecture + " " + RuntimeInformation.OSDescription; } }
    }

    public enum FullScreenMovieControlMode { CancelOnInput }

    public enum FullScreenMovieScalingMode { AspectFit }

    public static class Handheld
    {
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
        {
            // No movie is played; true is returned at once.
            return true;
        }
    }

    public struct LayerMask
    {
        static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        /// <summary>A name that is no built-in layer gets the next free number from 8 on, kept for the run.</summary>
        public static int NameToLayer(string layerName)
        {
            // Unity returns -1 for a name with no layer, where this stub assigns a new layer
            // number.
            int i = names.IndexOf(layerName);
            if (i < 0)
            {
                while (names.Count < 8)
                {
                    names.Add("");
                }
                names.Add(layerName);
                i = names.Count - 1;
            }
            return i;
        }
    }
}

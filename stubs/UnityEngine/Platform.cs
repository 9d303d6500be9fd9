/*
 * Stand-in for Unity's platform classes (not Unity itself): Application, Screen, SystemInfo,
 * QualitySettings, Time, Camera, Input and Debug. The host sets the application and screen facts
 * and feeds the input; the log goes to standard output.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class Application
    {
        public static string identifier = "";
        public static string version = "1.0";
        public static string persistentDataPath = ".";
        public static string streamingAssetsPath = ".";
        public static int targetFrameRate = -1;
    }

    public static class Screen
    {
        public static int width = 1080;
        public static int height = 1920;
        public static float dpi = 440;
    }

    /// <summary>Facts read off this machine.</summary>
    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                try { return File.ReadAllText("/etc/machine-id").Trim(); }
                catch (IOException) { return Environment.MachineName; }
                catch (UnauthorizedAccessException) { return Environment.MachineName; }
            }
        }

        public static string deviceModel => Environment.MachineName + " " + RuntimeInformation.OSArchitecture;

        public static string operatingSystem => RuntimeInformation.OSDescription;
    }

    public static class QualitySettings
    {
        public static int vSyncCount;
    }

    /// <summary>The clock advances a fixed 0.02 s a frame.</summary>
    public static class Time
    {
        public static float time;
        public static float deltaTime => 0.02f;
        public static float fixedDeltaTime => 0.02f;
    }

    /// <summary>An orthographic camera looking at the origin.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5;

        public static Camera main => Object.FindObjectOfType<Camera>();

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float unitsPerPixel = 2 * orthographicSize / Screen.height;
            Vector3 c = transform.position;
            return new Vector3(c.x + (p.x - Screen.width / 2f) * unitsPerPixel, c.y + (p.y - Screen.height / 2f) * unitsPerPixel, c.z + p.z);
        }
    }

    /// <summary>The mouse, fed by the host through Engine.Press, Move and Release; positions are in
    /// screen pixels from the bottom left.</summary>
    public static class Input
    {
        internal static bool down, up;

        public static Vector3 mousePosition { get; private set; }

        public static bool GetMouseButtonDown(int button) => button == 0 && down;

        public static bool GetMouseButtonUp(int button) => button == 0 && up;

        internal static void Set(float x, float y) { mousePosition = new Vector3(x, y, 0); }

        internal static void EndFrame() { down = up = false; }

        internal static void Clear() { down = up = false; mousePosition = Vector3.zero; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }
}

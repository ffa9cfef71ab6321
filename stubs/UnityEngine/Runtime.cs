// Stand-in for the Unity engine's runtime services (Time, Application, Screen, SystemInfo,
// PlayerPrefs, Resources, Debug, Input, Physics). Device values come from environment settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class Time
    {
        static readonly System.Diagnostics.Stopwatch s_Clock = System.Diagnostics.Stopwatch.StartNew();
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float timeScale { get; set; } = 1;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup { get { return (float)s_Clock.Elapsed.TotalSeconds; } }

        internal static void Advance(float dt)
        {
            deltaTime = dt * timeScale;
            time += deltaTime;
            unscaledTime += dt;
            frameCount++;
        }
    }

    public enum RuntimePlatform { WindowsPlayer, IPhonePlayer, Android, LinuxPlayer, WP8Player }

    public enum SystemLanguage { English, French, German, Italian, Portuguese, Russian, Spanish, Unknown }

    public static class Application
    {
        public static string persistentDataPath
        {
            get { return Dir("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Mineria")); }
        }
        public static string temporaryCachePath
        {
            get { return Dir("UNITY_TEMPORARY_CACHE_PATH", Path.Combine(Path.GetTempPath(), "Mineria")); }
        }
        /// <summary>
        /// The platform comes from the UNITY_PLATFORM setting, with LinuxPlayer as the fallback,
        /// and not from the machine running the code as in Unity.
        /// </summary>
        public static RuntimePlatform platform { get { return Settings.Enum("UNITY_PLATFORM", RuntimePlatform.LinuxPlayer); } }
        public static SystemLanguage systemLanguage { get { return Settings.Enum("UNITY_SYSTEM_LANGUAGE", SystemLanguage.English); } }
        public static string loadedLevelName { get { return UnityHost.LoadedLevel; } }
        /// <summary>The frame rate the game asks for; the frames here run at UNITY_FRAME_TIME whatever it is.</summary>
        public static int targetFrameRate = -1;

        /// <summary>Builds the named scene from the host's registry at the end of the frame.</summary>
        public static void LoadLevel(string name) { UnityHost.LoadLevel(name); }
        /// <summary>
        /// This loads exactly as LoadLevel does, at the end of the frame, and returns nothing,
        /// while Unity's LoadLevelAsync returns an AsyncOperation for tracking progress.
        /// </summary>
        public static void LoadLevelAsync(string name) { UnityHost.LoadLevel(name); }
        /// <summary>
        /// In this stub the URL is only logged, while Unity opens it with the system's browser or
        /// handler.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
        public static void Quit() { UnityHost.QuitRequested = true; }

        static string Dir(string setting, string fallback)
        {
            string d = Settings.Get(setting, fallback);
            Directory.CreateDirectory(d);
            return d;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Screen width, height and dpi come from settings with fixed fallbacks, not from a real
        /// display as in Unity.
        /// </summary>
        public static int width { get { return (int)Settings.Float("UNITY_SCREEN_WIDTH", 1280); } }
        public static int height { get { return (int)Settings.Float("UNITY_SCREEN_HEIGHT", 720); } }
        public static float dpi { get { return Settings.Float("UNITY_SCREEN_DPI", 160); } }
    }

    public static class SystemInfo
    {
        public static string operatingSystem { get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; } }
        public static string deviceModel { get { return System.Runtime.InteropServices.RuntimeInformation.OSArchitecture + " PC"; } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static string processorType { get { return System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString(); } }
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20); } }
        /// <summary>
        /// From here down the graphics and device-feature values are fixed (no device, zero sizes,
        /// nothing supported), while Unity reports the real hardware.
        /// </summary>
        public static string graphicsDeviceName { get { return "None"; } }
        public static string graphicsDeviceVersion { get { return "None"; } }
        public static int graphicsMemorySize { get { return 0; } }
        public static int graphicsPixelFillrate { get { return 0; } }
        public static int graphicsShaderLevel { get { return 0; } }
        public static int maxTextureSize { get { return 4096; } }
        public static bool supports3DTextures { get { return false; } }
        public static bool supportsAccelerometer { get { return false; } }
        public static bool supportsComputeShaders { get { return false; } }
        public static bool supportsGyroscope { get { return false; } }
        public static bool supportsImageEffects { get { return false; } }
        public static bool supportsInstancing { get { return false; } }
        public static bool supportsLocationService { get { return false; } }
        public static bool supportsRenderTextures { get { return false; } }
        public static bool supportsRenderToCubemap { get { return false; } }
        public static bool supportsShadows { get { return false; } }
        public static bool supportsSparseTextures { get { return false; } }
        public static bool supportsVertexPrograms { get { return false; } }
        public static bool supportsVibration { get { return false; } }

        /// <summary>A hash of this machine's id, name and user: the same from run to run.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                string id = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : "";
                byte[] h = System.Security.Cryptography.SHA1.HashData(Encoding.UTF8.GetBytes(id + "|" + Environment.MachineName + "|" + Environment.UserName));
                return Convert.ToHexString(h).ToLowerInvariant();
            }
        }
    }

    /// <summary>Kept in a file, prefs.txt, under Application.persistentDataPath: one key=value line each, escaped.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> s_Values;

        static Dictionary<string, string> Values
        {
            get
            {
                if (s_Values == null)
                {
                    s_Values = new Dictionary<string, string>();
                    if (File.Exists(FilePath))
                        foreach (string line in File.ReadAllLines(FilePath))
                        {
                            int i = line.IndexOf('=');
                            if (i > 0)
                                s_Values[Uri.UnescapeDataString(line.Substring(0, i))] = Uri.UnescapeDataString(line.Substring(i + 1));
                        }
                }
                return s_Values;
            }
        }

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "prefs.txt"); } }

        static void Set(string key, string value)
        {
            lock (typeof(PlayerPrefs))
            {
                Values[key] = value;
                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair<string, string> kv in Values)
                    sb.Append(Uri.EscapeDataString(kv.Key)).Append('=').Append(Uri.EscapeDataString(kv.Value)).Append('\n');
                // The whole file is rewritten on every Set, while Unity keeps changes in memory
                // until PlayerPrefs.Save or until the application quits.
                File.WriteAllText(FilePath, sb.ToString());
            }
        }

        public static void SetString(string key, string value) { Set(key, "s" + value); }
        public static void SetInt(string key, int value) { Set(key, "i" + value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue)
        {
            string v;
            lock (typeof(PlayerPrefs))
                return Values.TryGetValue(key, out v) && v.StartsWith("s") ? v.Substring(1) : defaultValue;
        }
        public static int GetInt(string key, int defaultValue)
        {
            string v;
            lock (typeof(PlayerPrefs))
                return Values.TryGetValue(key, out v) && v.StartsWith("i") ? int.Parse(v.Substring(1), System.Globalization.CultureInfo.InvariantCulture) : defaultValue;
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
        public static void LogException(Exception exception) { Console.Error.WriteLine("Exception: " + exception); }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Touch(int fingerId, Vector2 position, TouchPhase phase) : this()
        {
            this.fingerId = fingerId;
            this.position = position;
            this.phase = phase;
        }
        public int fingerId { get; private set; }
        public Vector2 position { get; private set; }
        public TouchPhase phase { get; private set; }
    }

    /// <summary>Fed by the host through SetTouches, SetMouse and SetAxis before a frame.</summary>
    public static class Input
    {
        static Touch[] s_Touches = new Touch[0];
        static readonly bool[] s_Buttons = new bool[3], s_Previous = new bool[3];
        static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; private set; }
        public static int touchCount { get { return s_Touches.Length; } }
        public static Touch GetTouch(int index) { return s_Touches[index]; }
        public static bool GetMouseButton(int button) { return s_Buttons[button]; }
        public static bool GetMouseButtonUp(int button) { return s_Previous[button] && !s_Buttons[button]; }
        public static float GetAxis(string axisName)
        {
            float v;
            // An axis that was never set reads 0 here, while Unity throws an ArgumentException for
            // an axis not set up in the input manager.
            return s_Axes.TryGetValue(axisName, out v) ? v : 0;
        }

        public static void SetTouches(params Touch[] touches) { s_Touches = touches; }
        public static void SetMouse(Vector3 position, int button, bool down)
        {
            mousePosition = position;
            s_Buttons[button] = down;
        }
        public static void SetAxis(string axisName, float value) { s_Axes[axisName] = value; }

        internal static void EndFrame()
        {
            Array.Copy(s_Buttons, s_Previous, s_Buttons.Length);
        }
    }

    public static class Physics
    {
        /// <summary>Nearest enabled BoxCollider in the layer mask hit by the ray.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Raycast(origin, direction, out hitInfo, maxDistance, layerMask, null);
        }

        /// <summary>The same among the colliders of the objects that the filter takes (all, without one).</summary>
        internal static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, Predicate<GameObject> filter)
        {
            Ray ray = new Ray(origin, direction);
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>())
            {
                RaycastHit h;
                if (box.enabled && (layerMask & (1 << box.gameObject.layer)) != 0 && (filter == null || filter(box.gameObject)) && box.Raycast(ray, out h, maxDistance) && (!found || h.distance < hitInfo.distance))
                {
                    hitInfo = h;
                    found = true;
                }
            }
            return found;
        }
    }
}

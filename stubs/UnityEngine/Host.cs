// Stand-in for the Unity engine (UnityEngine.dll): the player's side (EngineHost: settings, frames, input feed)
// and Application, Time, Screen, SystemInfo, PlayerPrefs, Input and Debug.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    // The host drives the engine as the Unity player would. Settings come from environment variables:
    // GAME_DATA_PATH (persistentDataPath), GAME_PLATFORM (a RuntimePlatform name), GAME_VERSION, GAME_SCREEN ("720x1280"), GAME_LOG=1 (Debug.Log to stdout).
    public static class EngineHost
    {
        // The last exceptions thrown by behaviours' callbacks (and engine errors), oldest first.
        public static readonly List<string> errors = new List<string>();
        public static bool quitRequested;

        // A fresh run: settings read again, every object, scene, timer and input dropped, PlayerPrefs reloaded.
        public static void setup(string persistentDataPath = null)
        {
            Application.configure(persistentDataPath);
            Engine.reset();
            Views.reset();
            Time.reset();
            Input.reset();
            Random.reset();
            PlayerPrefs.load();
            errors.Clear();
            Application.openedURLs.Clear();
            quitRequested = false;
        }

        public static void loadFirstScene(string name) => Engine.loadScene(name);
        public static void frame(float deltaTime = 1 / 30f) => Engine.frame(deltaTime);
        public static void run(float seconds, float deltaTime = 1 / 30f)
        {
            for (int n = Math.Max(1, (int)Math.Ceiling(seconds / deltaTime - 1e-3)); n > 0; n--) frame(deltaTime);
        }

        public static void pause(bool paused)
        {
            foreach (MonoBehaviour b in Engine.live.ToArray()) if (!b.destroyed && b.m_go.activeInHierarchy) Engine.send(b, "OnApplicationPause", paused);
        }

        public static void quit()
        {
            foreach (MonoBehaviour b in Engine.live.ToArray()) if (!b.destroyed) Engine.send(b, "OnApplicationQuit");
            foreach (GameObject root in Engine.allRoots()) Engine.destroyNow(root);
        }

        // The roots of the loaded scenes, then the DontDestroyOnLoad ones.
        public static List<GameObject> allRootObjects() => Engine.allRoots();

        // Screen points (origin bottom left); each event is seen by one frame, in order: Input's touches on a
        // mobile platform, and the mouse (button 0) always, as Unity simulates the mouse with touches.
        public static void touchDown(Vector2 screen) => Input.feed(TouchPhase.Began, screen);
        public static void touchMove(Vector2 screen) => Input.feed(TouchPhase.Moved, screen);
        public static void touchUp(Vector2 screen) => Input.feed(TouchPhase.Ended, screen);

        internal static void logException(Exception e)
        {
            Console.Error.WriteLine(e);
            addError(e.ToString());
            Application.raise(e.GetType().Name + ": " + e.Message, e.StackTrace ?? "", LogType.Exception);
        }

        internal static void addError(string message)
        {
            lock (errors)
            {
                errors.Add(message);
                if (errors.Count > 100) errors.RemoveAt(0);
            }
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, WP8Player = 20
    }

    public static class Application
    {
        static Application() { configure(null, false); }

        public static string persistentDataPath { get; private set; }
        /// <summary>
        /// Both paths sit under the program's base directory on every platform here, whereas
        /// Unity's depend on the platform and build, such as inside the APK on Android.
        /// </summary>
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "Assets", "StreamingAssets");
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Assets");
        public static string version { get; private set; }
        public static RuntimePlatform platform { get; private set; }
        public static bool isMobilePlatform => platform == RuntimePlatform.IPhonePlayer || platform == RuntimePlatform.Android || platform == RuntimePlatform.WP8Player;
        /// <summary>
        /// Fixed to true here; Unity reports false in the editor outside play mode.
        /// </summary>
        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = -1;
        // Every URL the game opened, in order (also printed to the console).
        public static readonly List<string> openedURLs = new List<string>();

        /// <summary>
        /// The URL is only recorded and printed; Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url)
        {
            openedURLs.Add(url);
            Console.WriteLine("OpenURL: " + url);
        }
        /// <summary>
        /// Only raises EngineHost.quitRequested; Unity's player shuts down on this call.
        /// </summary>
        public static void Quit() => EngineHost.quitRequested = true;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void raise(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);

        internal static int screenWidth, screenHeight;
        internal static void configure(string dataPath, bool create = true)
        {
            persistentDataPath = dataPath ?? Environment.GetEnvironmentVariable("GAME_DATA_PATH")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "pelvabex");
            if (create) Directory.CreateDirectory(persistentDataPath);
            string p = Environment.GetEnvironmentVariable("GAME_PLATFORM");
            platform = string.IsNullOrEmpty(p) ? RuntimePlatform.LinuxPlayer : Enum.Parse<RuntimePlatform>(p);
            version = Environment.GetEnvironmentVariable("GAME_VERSION") ?? "1.0.0";
            string[] size = (Environment.GetEnvironmentVariable("GAME_SCREEN") ?? "720x1280").Split('x');
            screenWidth = int.Parse(size[0]);
            screenHeight = int.Parse(size[1]);
            Debug.verbose = Environment.GetEnvironmentVariable("GAME_LOG") == "1";
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// Here this is the simulated unscaledTime, advanced only by frames; Unity's is wall-clock
        /// time since startup.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1;
        public static int frameCount { get; private set; }

        internal static void reset() { time = deltaTime = unscaledTime = 0; fixedDeltaTime = 0.02f; timeScale = 1; frameCount = 0; }
        internal static void advance(float dt)
        {
            frameCount++;
            unscaledTime += dt;
            // The step is not capped here; Unity limits deltaTime to Time.maximumDeltaTime.
            deltaTime = dt * timeScale;
            time += deltaTime;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed by GAME_SCREEN when configured; Unity reports the current window or display size.
        /// </summary>
        public static int width => Application.screenWidth;
        public static int height => Application.screenHeight;
    }

    public static class SystemInfo
    {
        // A stable id for this device, kept under persistentDataPath.
        public static string deviceUniqueIdentifier
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "device_id");
                lock (typeof(SystemInfo))
                {
                    // A random GUID kept in a file, so clearing the folder gives a new id; Unity
                    // derives it from the device.
                    if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString("N"));
                    return File.ReadAllText(file).Trim();
                }
            }
        }
        /// <summary>
        /// On IPhonePlayer both values are fixed strings here; Unity reports the real model
        /// identifier and OS version.
        /// </summary>
        public static string deviceModel => Application.platform == RuntimePlatform.IPhonePlayer ? "iPhone" : Environment.MachineName;
        public static string operatingSystem => Application.platform == RuntimePlatform.IPhonePlayer ? "iPhone OS 11.0" : System.Runtime.InteropServices.RuntimeInformation.OSDescription;
    }

    // Kept in PlayerPrefs.json under persistentDataPath (values tagged i:, f:, s:), written at each change.
    public static class PlayerPrefs
    {
        static readonly System.Globalization.CultureInfo inv = System.Globalization.CultureInfo.InvariantCulture;
        static Dictionary<string, object> data = new Dictionary<string, object>();
        static string file;

        internal static void load()
        {
            lock (data)
            {
                data.Clear();
                file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (!File.Exists(file)) return;
                foreach (var kv in JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)))
                {
                    string v = kv.Value.Substring(2);
                    data[kv.Key] = kv.Value[0] == 'i' ? int.Parse(v, inv) : kv.Value[0] == 'f' ? float.Parse(v, inv) : (object)v;
                }
            }
        }

        static void set(string key, object value)
        {
            lock (data)
            {
                if (file == null) load();
                data[key] = value;
                // Every set rewrites the file here; Unity keeps changes in memory until Save or
                // quit.
                Save();
            }
        }
        static T get<T>(string key, T defaultValue)
        {
            lock (data)
            {
                if (file == null) load();
                return data.TryGetValue(key, out object v) && v is T t ? t : defaultValue;
            }
        }

        public static void SetInt(string key, int value) => set(key, value);
        public static void SetFloat(string key, float value) => set(key, value);
        public static void SetString(string key, string value) => set(key, value);
        public static int GetInt(string key, int defaultValue = 0) => get(key, defaultValue);
        public static float GetFloat(string key, float defaultValue = 0) => get(key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => get(key, defaultValue);
        public static bool HasKey(string key) { lock (data) { if (file == null) load(); return data.ContainsKey(key); } }
        public static void DeleteKey(string key) { lock (data) { data.Remove(key); Save(); } }
        public static void DeleteAll() { lock (data) { data.Clear(); Save(); } }
        public static void Save()
        {
            lock (data)
            {
                if (file == null) load();
                File.WriteAllText(file, JsonSerializer.Serialize(data.ToDictionary(kv => kv.Key,
                    kv => kv.Value is int i ? "i:" + i.ToString(inv) : kv.Value is float f ? "f:" + f.ToString("R", inv) : "s:" + kv.Value)));
            }
        }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly Queue<(TouchPhase phase, Vector2 pos)> queue = new Queue<(TouchPhase, Vector2)>();
        static readonly List<Touch> current = new List<Touch>();
        static bool down, up, held;
        static Vector3 mouse;

        /// <summary>
        /// Stored but ignored here: at most one touch, with fingerId 0, exists at a time, unlike
        /// Unity, which tracks one touch per finger.
        /// </summary>
        public static bool multiTouchEnabled { get; set; } = true;
        public static int touchCount => current.Count;
        public static Touch[] touches => current.ToArray();
        public static Touch GetTouch(int index) => current[index];
        public static Vector3 mousePosition => mouse;
        /// <summary>
        /// Only button 0 is tracked; other buttons always give false here, unlike Unity, which
        /// reads the right and middle buttons.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && held;
        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        public static bool GetMouseButtonUp(int button) => button == 0 && up;

        internal static void reset() { lock (queue) queue.Clear(); current.Clear(); down = up = held = false; mouse = Vector3.zero; }
        internal static void feed(TouchPhase phase, Vector2 pos) { lock (queue) queue.Enqueue((phase, pos)); }

        internal static void beginFrame()
        {
            down = up = false;
            current.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
            for (int i = 0; i < current.Count; i++) current[i] = new Touch { fingerId = current[i].fingerId, position = current[i].position, tapCount = 1, phase = TouchPhase.Stationary, deltaTime = Time.deltaTime };
            (TouchPhase phase, Vector2 pos) e;
            lock (queue) { if (queue.Count == 0) return; e = queue.Dequeue(); }
            mouse = e.pos;
            if (e.phase == TouchPhase.Began) down = held = true;
            if (e.phase == TouchPhase.Ended) { up = true; held = false; }
            if (!Application.isMobilePlatform) return;
            Vector2 last = current.Count > 0 ? current[0].position : e.pos;
            current.Clear();
            current.Add(new Touch { fingerId = 0, position = e.pos, deltaPosition = e.pos - last, tapCount = 1, phase = e.phase, deltaTime = Time.deltaTime });
        }
    }

    // Log goes to stdout only with GAME_LOG=1; errors and exceptions go to stderr.
    public static class Debug
    {
        internal static bool verbose = Environment.GetEnvironmentVariable("GAME_LOG") == "1";

        static void write(LogType type, object message)
        {
            string s = message?.ToString() ?? "Null";
            if (type == LogType.Error || type == LogType.Exception) Console.Error.WriteLine(s);
            else if (verbose) Console.WriteLine(s);
            Application.raise(s, "", type);
        }

        public static void Log(object message) => write(LogType.Log, message);
        /// <summary>
        /// The context is ignored; Unity uses it to link the message to an object in the editor.
        /// </summary>
        public static void Log(object message, Object context) => write(LogType.Log, message);
        public static void LogWarning(object message) => write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => write(LogType.Warning, message);
        public static void LogError(object message) => write(LogType.Error, message);
        public static void LogError(object message, Object context) => write(LogType.Error, message);
        /// <summary>
        /// The handlers get the exception's whole ToString and an empty stack trace here; Unity
        /// passes "Type: message" and the exception's own stack trace.
        /// </summary>
        public static void LogException(Exception exception) => write(LogType.Exception, exception);
        public static void LogFormat(string format, params object[] args) => write(LogType.Log, string.Format(format, args));
    }
}

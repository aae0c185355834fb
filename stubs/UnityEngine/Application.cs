// Stand-in for UnityEngine.Time, Debug, Application and PlayerPrefs. Time moves by EngineHost.TimeStep a frame;
// Debug writes to EngineHost.Log; PlayerPrefs and persistentDataPath live in folders the host sets.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static int frameCount { get; private set; }
        /// <summary>
        /// Equals game time here, so it advances only with frames. In Unity it is wall-clock time
        /// since startup.
        /// </summary>
        public static float realtimeSinceStartup { get { return time; } }

        internal static void Advance(float step)
        {
            deltaTime = step;
            time += deltaTime;
            frameCount++;
        }
        internal static void Reset() { time = 0f; deltaTime = 0f; frameCount = 0; }
    }

    public enum LogType { Error, Warning, Log, Exception }

    public static class Debug
    {
        // Where the game's log goes; the host may replace it.
        public static Action<LogType, string> Output = (type, text) => Console.WriteLine(type == LogType.Log ? text : type + ": " + text);

        public static void Log(object message) { Output(LogType.Log, Str(message)); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogFormat(Object context, string format, params object[] args) { LogFormat(format, args); }
        public static void LogWarning(object message) { Output(LogType.Warning, Str(message)); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Output(LogType.Error, Str(message)); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
        public static void LogErrorFormat(Object context, string format, params object[] args) { LogErrorFormat(format, args); }
        public static void LogException(Exception exception) { Output(LogType.Exception, exception.ToString()); }

        static string Str(object o) { return o == null ? "Null" : Convert.ToString(o, CultureInfo.InvariantCulture); }
    }

    public enum RuntimePlatform { OSXEditor, WindowsEditor, IPhonePlayer, Android, LinuxPlayer }

    public static class Application
    {
        // The folder for the save file; the host sets it.
        public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "XenoShyft");
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        public static string dataPath { get { return EngineHost.DataPath; } }

        // Ends the run: the app closes (EngineHost.Quit) and the host stops calling frames.
        public static void Quit()
        {
            Debug.Log("Application.Quit");
            EngineHost.Quit();
        }
        public static void OpenURL(string url)
        {
            // Only logs the URL, where Unity opens it.
            Debug.Log("OpenURL " + url);
        }
    }

    public static class PlayerPrefs
    {
        // The folder holding the prefs file; the host sets it (each test its own).
        public static string Folder = Path.Combine(Path.GetTempPath(), "XenoShyftPrefs");
        static Dictionary<string, JsonElement> values;
        static string loadedFrom;

        static string FilePath { get { return Path.Combine(Folder, "playerprefs.json"); } }

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values == null || loadedFrom != Folder)
                {
                    loadedFrom = Folder;
                    values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, JsonElement>();
                }
                return values;
            }
        }

        // Forgets what was read, so the next access reads the file again (as a restarted app does).
        public static void Reload() { values = null; }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out int i) ? i : defaultValue;
        }
        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return Values.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : defaultValue;
        }
        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
        }
        public static void SetInt(string key, int value) { Values[key] = JsonSerializer.SerializeToElement(value); }
        public static void SetFloat(string key, float value) { Values[key] = JsonSerializer.SerializeToElement(value); }
        public static void SetString(string key, string value) { Values[key] = JsonSerializer.SerializeToElement(value); }

        /// <summary>
        /// Only this call writes the file, and Quit does not save, unlike Unity, which also writes
        /// prefs when the application quits. Values set but not saved are therefore lost on Reload.
        /// </summary>
        public static void Save()
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
    }
}

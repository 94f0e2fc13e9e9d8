// Stand-in for the Unity engine (not Unity's code): time, input, application, logging, prefs, JSON, the
// immediate-mode GUI, screenshots and scenes, as the game's scripts call them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class Time
    {
        internal static double now;

        public static float timeScale = 1f;
        public static float deltaTime { get; private set; }
        public static float time => (float)now;

        internal static void Advance()
        {
            // deltaTime is a fixed frameTime scaled by timeScale rather than the real time since
            // the last frame, as it is in Unity.
            deltaTime = Engine.frameTime * timeScale;
            now += deltaTime;
        }
    }

    public enum KeyCode
    {
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Space = 32,
        P = 112
    }

    public static class Input
    {
        public static string inputString => Engine.typed;
        public static bool GetKeyDown(KeyCode key) => Engine.keys.Contains(key);
    }

    public static class Application
    {
        // Set UNITY_PERSISTENT_DATA_PATH to keep the saved data elsewhere
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "unity3d", "WordBattle");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// Only a flag is set here, and nothing writes PlayerPrefs on quit, so values not passed to
        /// Save are lost; Unity writes them out on quit.
        /// </summary>
        public static void Quit() => Engine.quitRequested = true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }

    // Kept in memory; Save() writes them to PlayerPrefs.json in the persistent data folder
    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        static Store store;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Store Prefs
        {
            get
            {
                if (store == null)
                {
                    store = File.Exists(FilePath) ? JsonUtility.FromJson<Store>(File.ReadAllText(FilePath)) : new Store();
                }
                return store;
            }
        }

        internal static void Reload() => store = null;

        public static int GetInt(string key, int defaultValue = 0) => Prefs.ints.TryGetValue(key, out int v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Prefs.floats.TryGetValue(key, out float v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Prefs.strings.TryGetValue(key, out string v) ? v : defaultValue;
        public static void SetInt(string key, int value) => Prefs.ints[key] = value;
        public static void SetFloat(string key, float value) => Prefs.floats[key] = value;
        public static void SetString(string key, string value) => Prefs.strings[key] = value;
        public static void Save() => File.WriteAllText(FilePath, JsonUtility.ToJson(Prefs, true));
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions plain = new JsonSerializerOptions { IncludeFields = true };
        static readonly JsonSerializerOptions pretty = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

        /// <summary>
        /// System.Text.Json writes public fields and public properties but not private fields
        /// marked SerializeField, where Unity's JsonUtility writes public fields and SerializeField
        /// fields but not properties.
        /// </summary>
        public static string ToJson(object obj, bool prettyPrint = false) => JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? pretty : plain);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, plain);
    }

    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void BeginVertical(string style) { }
        public static void EndVertical() { }
        public static void Label(string text) => Engine.gui.Add(text);

        // True in the frame in which the host clicked the button with this label
        public static bool Button(string text)
        {
            Engine.gui.Add("[" + text + "]");
            return Engine.guiClick == text;
        }
    }

    public static class ScreenCapture
    {
        // No renderer here: the screenshot is a blank 1x1 PNG under that file name
        public static void CaptureScreenshot(string filename) => File.WriteAllBytes(filename, Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGP4DwQACfsD/fteaysAAAAASUVORK5CYII="));
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        public string name { get; }

        public Scene(string name) { this.name = name; }

        public GameObject[] GetRootGameObjects() =>
            Engine.objects.Where(g => g.transform.parent == null && !g.dontDestroy).ToArray();
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        // Takes effect at the end of the frame
        public static void LoadScene(string sceneName) => Engine.pendingScene = sceneName;
        public static Scene GetActiveScene() => new Scene(Engine.activeScene);

        internal static void RaiseLoaded(Scene scene) => sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
    }
}

// Stand-in for the game engine's services: console log, saved settings, resources, URLs, screen,
// analytics and audio, each as plain as the scripts need.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.Error.WriteLine(message); }
    }

    // Kept in memory for the run.
    public static class PlayerPrefs
    {
        internal static Dictionary<string, int> values = new Dictionary<string, int>();
        public static int GetInt(string key, int defaultValue) { return values.TryGetValue(key, out int v) ? v : defaultValue; }
        public static void SetInt(string key, int value) { values[key] = value; }
        public static void Save() { }
    }

    public class TextAsset : Object
    {
        public string text;
    }

    // Reads Resources/<path>/ under the directory the program runs in.
    public static class Resources
    {
        public static Object[] LoadAll(string path, Type type)
        {
            string dir = Path.Combine(Directory.GetCurrentDirectory(), "Resources", path);
            if (type != typeof(TextAsset) || !Directory.Exists(dir))
                return new Object[0];
            return Directory.GetFiles(dir).OrderBy(f => f)
                .Select(f => new TextAsset { name = Path.GetFileNameWithoutExtension(f), text = File.ReadAllText(f) })
                .ToArray();
        }
    }

    public static class Application
    {
        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
    }

    // Set by the host.
    public static class Screen
    {
        public static int width = 1280;
        public static int height = 720;
    }

    public class AudioClip : Object { }

    public class AudioSource : Component
    {
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            Debug.Log("Sound " + clip.name + " at " + position + " volume " + volume);
        }
    }
}

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static void CustomEvent(string name) { Debug.Log("Analytics " + name); }
    }
}

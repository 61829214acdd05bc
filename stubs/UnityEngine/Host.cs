// Stand-in for the Unity engine: time, keyboard, settings, application and logging. The host sets
// the time and the keys held each frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float time;
        public static float deltaTime;
    }

    public enum KeyCode
    {
        Backspace,
        Return,
        Escape,
        Space,
        Delete,
        Keypad2,
        Keypad8,
        KeypadEnter,
        UpArrow,
        DownArrow,
        RightShift,
        LeftShift,
    }

    /// <summary>Answers from the keys held in this frame and in the one before.</summary>
    public static class Input
    {
        static HashSet<KeyCode> held = new HashSet<KeyCode>();
        static HashSet<KeyCode> heldBefore = new HashSet<KeyCode>();

        /// <summary>Called by the host at the start of each frame.</summary>
        public static void SetKeys(IEnumerable<KeyCode> keys)
        {
            heldBefore = held;
            held = new HashSet<KeyCode>(keys);
        }

        public static bool GetKey(KeyCode key) => held.Contains(key);

        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !heldBefore.Contains(key);

        public static bool GetKeyUp(KeyCode key) => !held.Contains(key) && heldBefore.Contains(key);
    }

    /// <summary>Save writes the values to a file in the working directory; the first read loads it.</summary>
    public static class PlayerPrefs
    {
        const string FILE = "PlayerPrefs.txt";
        static Dictionary<string, int> values;

        static Dictionary<string, int> Values
        {
            get
            {
                values ??= File.Exists(FILE)
                    ? File.ReadAllLines(FILE).Select(line => line.Split('=')).ToDictionary(pair => pair[0], pair => int.Parse(pair[1]))
                    : new Dictionary<string, int>();
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out var value) ? value : defaultValue;

        public static void SetInt(string key, int value) => Values[key] = value;

        public static void DeleteAll() => values = new Dictionary<string, int>();

        public static void Save() => File.WriteAllLines(FILE, Values.Select(pair => pair.Key + "=" + pair.Value));
    }

    public static class Application
    {
        /// <summary>Raised by Quit, so that a host can end its loop.</summary>
        public static event Action quitting;

        /// <summary>There is no browser: prints the address on standard output.</summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);

        public static void Quit() => quitting?.Invoke();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), new JsonSerializerOptions { IncludeFields = true });
    }
}

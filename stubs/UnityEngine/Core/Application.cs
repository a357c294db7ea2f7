// Stand-in for UnityEngine core services: Debug, Application, SystemInfo, PlayerPrefs, Input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Debug
    {
        static void Write(string kind, object message, Object context)
        {
            string line = kind + (message == null ? "Null" : message.ToString());
            if (context is object)
                line += " [" + SafeName(context) + "]";
            Console.WriteLine(line);
        }

        static string SafeName(Object o)
        {
            try
            {
                return o.name;
            }
            catch
            {
                return o.GetType().Name;
            }
        }

        public static void Log(object message) { Write("", message, null); }
        public static void Log(object message, Object context) { Write("", message, context); }
        public static void LogWarning(object message) { Write("Warning: ", message, null); }
        public static void LogWarning(object message, Object context) { Write("Warning: ", message, context); }
        public static void LogError(object message) { Write("Error: ", message, null); }
        public static void LogError(object message, Object context) { Write("Error: ", message, context); }
        public static void LogException(Exception exception) { Write("Exception: ", exception, null); }
        public static void LogException(Exception exception, Object context) { Write("Exception: ", exception, context); }
        public static void LogFormat(string format, params object[] args) { Write("", string.Format(format, args), null); }
        public static void LogWarningFormat(string format, params object[] args) { Write("Warning: ", string.Format(format, args), null); }
        public static void LogErrorFormat(string format, params object[] args) { Write("Error: ", string.Format(format, args), null); }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, PS4 = 25, XboxOne = 27, Switch = 32
    }

    public static class Application
    {
        /// <summary>
        /// Fixed at false, unlike Unity, where it is true while running inside the editor.
        /// </summary>
        public static bool isEditor { get { return false; } }
        /// <summary>
        /// Always WindowsPlayer whatever machine runs the code, unlike Unity, which reports the
        /// platform actually running.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.WindowsPlayer; } }
        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

        public static string persistentDataPath
        {
            get
            {
                // A fixed folder under the system temp directory, created on every read, unlike
                // Unity, which uses a per-user folder named from the company and product settings.
                string dir = Path.Combine(Path.GetTempPath(), "WandsPersistent");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static void Quit()
        {
            if (EngineLoop.QuitRequested)
                return;
            EngineLoop.QuitRequested = true;
            EngineLoop.SendToAll("OnApplicationQuit");
            PlayerPrefs.Save();     // Unity writes the prefs when the player quits
        }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                // Hashes the machine and user names, so two accounts on one computer get different
                // values, unlike Unity, where the value identifies the device.
                byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }

        public static string deviceModel { get { return "PC"; } }
    }

    // In memory; Save() (and quitting) writes <persistentDataPath>/PlayerPrefs.json, read back at the program's first use (after each EngineLoop.Reset).
    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_values;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, object> Values
        {
            get
            {
                if (s_values == null)
                {
                    s_values = new Dictionary<string, object>();
                    try
                    {
                        if (File.Exists(FilePath))
                            foreach (var pair in JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)))
                                s_values[pair.Key] = pair.Value is long l ? (int)l : pair.Value is double d ? (float)d : pair.Value;
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                return s_values;
            }
        }

        internal static void ResetMemory() { s_values = null; }

        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void SetString(string key, string value) { Values[key] = value; }
        public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
        public static void DeleteAll() { Values.Clear(); }
        /// <summary>
        /// Writes a JSON file, unlike Unity on Windows, which keeps prefs in the registry.
        /// </summary>
        public static void Save() { File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented)); }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }

    // Keyboard and mouse state that the host or a test sets (SetKey / mousePosition); a press is "down" for the frame it lands in.
    public static class Input
    {
        static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        static readonly Dictionary<KeyCode, int> s_downFrame = new Dictionary<KeyCode, int>();
        static readonly Dictionary<KeyCode, int> s_upFrame = new Dictionary<KeyCode, int>();

        public static Vector3 mousePosition { get; set; }

        /// <summary>Presses (true) or releases (false) a key or mouse button (KeyCode.Mouse0...).</summary>
        public static void SetKey(KeyCode key, bool pressed)
        {
            // Tick raises frameCount before anything reads input, so a press made between Ticks is
            // stamped with the next frame number, and GetKeyDown reports it during that frame.
            int frame = Time.frameCount + (EngineLoop.InTick ? 0 : 1);
            if (pressed && s_held.Add(key))
                s_downFrame[key] = frame;
            else if (!pressed && s_held.Remove(key))
                s_upFrame[key] = frame;
        }

        static bool At(Dictionary<KeyCode, int> frames, KeyCode key) { return frames.TryGetValue(key, out int f) && f == Time.frameCount; }

        public static bool GetKey(KeyCode key) { return s_held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return At(s_downFrame, key); }
        public static bool GetKeyUp(KeyCode key) { return At(s_upFrame, key); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }

        internal static void ResetState()
        {
            s_held.Clear();
            s_downFrame.Clear();
            s_upFrame.Clear();
            mousePosition = default(Vector3);
        }
    }
}

// A plain stand-in of the Unity engine: Time, Input, Application, Resources, JsonUtility,
// PlayerPrefs, Debug, Assertions, Rendering.BlendMode and the attributes the scripts use.
#pragma warning disable SYSLIB0050 // Unity's serialization rules read [Serializable] and [NonSerialized].
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class Time
    {
        internal static double s_time, s_fixedTime, s_realtime;
        internal static float s_delta;
        internal static bool s_inFixed;
        static float s_timeScale = 1f;

        /// <summary>Scaled seconds since Reset; inside a fixed step, the fixed step's time.</summary>
        public static float time { get { return (float)(s_inFixed ? s_fixedTime : s_time); } }
        /// <summary>1/60 * timeScale in a frame; the fixed step inside FixedUpdate and after WaitForFixedUpdate.</summary>
        public static float deltaTime { get { return s_inFixed ? fixedDeltaTime : s_delta; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float realtimeSinceStartup { get { return (float)s_realtime; } }
        public static float timeScale { get { return s_timeScale; } set { s_timeScale = Math.Max(0f, value); } }

        internal static void Reset()
        {
            s_time = s_fixedTime = s_realtime = 0;
            s_delta = 0f;
            s_inFixed = false;
            s_timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    public enum KeyCode
    {
        Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>(), s_becameHeld = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        internal static Touch[] s_nextTouches = new Touch[0];
        static Touch[] s_touches = new Touch[0];
        internal static Vector3 s_acceleration;
        static Vector3 s_mouse;

        public static bool GetKey(KeyCode key) { return s_held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }
        public static int touchCount { get { return s_touches.Length; } }
        public static Touch GetTouch(int index) { return s_touches[index]; }
        public static Touch[] touches { get { return (Touch[])s_touches.Clone(); } }
        public static Vector3 mousePosition { get { return s_mouse; } }
        public static Vector3 acceleration { get { return s_acceleration; } }

        /// <summary>At the start of each frame: this frame's key downs and touches.</summary>
        internal static void BeginFrame()
        {
            s_down.Clear();
            s_down.UnionWith(s_becameHeld);
            s_becameHeld.Clear();
            s_touches = s_nextTouches;
            if (s_touches.Length > 0) s_mouse = s_touches[0].position;
        }

        internal static void Reset()
        {
            s_held.Clear(); s_becameHeld.Clear(); s_down.Clear();
            s_nextTouches = s_touches = new Touch[0];
            s_acceleration = s_mouse = Vector3.zero;
        }
    }

    public sealed class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public static class Application
    {
        internal static string s_pendingLoad;
        internal static readonly List<AsyncOperation> s_pendingOps = new List<AsyncOperation>();

        public static string loadedLevelName { get; internal set; } = "";

        /// <summary>The load happens at the end of the frame; the operation is done from then on.</summary>
        public static AsyncOperation LoadLevelAsync(string levelName)
        {
            if (!EngineHost.s_scenes.ContainsKey(levelName ?? ""))
            {
                Debug.LogError("Scene '" + levelName + "' couldn't be loaded because it has not been registered");
                return null;
            }
            s_pendingLoad = levelName;
            AsyncOperation op = new AsyncOperation();
            s_pendingOps.Add(op);
            return op;
        }

        /// <summary>
        /// Unity ignores Quit in the editor and ends the player otherwise. Here it only sets
        /// EngineHost.QuitRequested, and RunFrames then stops before its next frame, so code after
        /// the call still runs in the current frame.
        /// </summary>
        public static void Quit() { EngineHost.RequestQuit(); }
    }

    public static class Resources
    {
        internal static string s_folder;
        internal static readonly SortedDictionary<string, GameObject> s_prefabs = new SortedDictionary<string, GameObject>(StringComparer.Ordinal);
        static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();
        static readonly string[] s_audio = { ".wav", ".mp3", ".ogg", ".aif", ".aiff" }, s_images = { ".png", ".jpg", ".jpeg", ".tga", ".psd", ".bmp", ".gif" };

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        /// <summary>A registered prefab, else the file under the resources folder with that path (no extension).</summary>
        public static Object Load(string path, Type type)
        {
            GameObject prefab;
            if (s_prefabs.TryGetValue(path, out prefab))
            {
                if (type.IsInstanceOfType(prefab)) return prefab;
                if (typeof(Component).IsAssignableFrom(type)) return prefab.GetComponent(type);
            }
            string file = FindFile(path);
            return file == null ? null : Asset(path, file, type);
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            List<T> found = new List<T>();
            foreach (Object o in LoadAll(path, typeof(T))) found.Add((T)o);
            return found.ToArray();
        }

        /// <summary>Every registered prefab at or below the folder (path order), else its files' assets (name order).</summary>
        public static Object[] LoadAll(string path, Type type)
        {
            List<Object> found = new List<Object>();
            string prefix = path.TrimEnd('/') + "/";
            foreach (KeyValuePair<string, GameObject> kv in s_prefabs)
            {
                if (kv.Key != path && !kv.Key.StartsWith(prefix, StringComparison.Ordinal)) continue;
                Object o = Load(kv.Key, type);
                if (o != null) found.Add(o);
            }
            if (found.Count > 0 || s_folder == null) return found.ToArray();
            string dir = Path.Combine(s_folder, path);
            if (Directory.Exists(dir))
            {
                List<string> files = new List<string>();
                foreach (string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                    if (!f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) files.Add(Path.GetRelativePath(s_folder, f).Replace('\\', '/'));
                files.Sort(StringComparer.Ordinal);
                foreach (string rel in files)
                {
                    string assetPath = Path.ChangeExtension(rel, null);
                    Object o = Asset(assetPath, Path.Combine(s_folder, rel), type);
                    if (o != null) found.Add(o);
                }
            }
            else
            {
                Object o = Load(path, type);
                if (o != null) found.Add(o);
            }
            return found.ToArray();
        }

        static string FindFile(string path)
        {
            if (s_folder == null || string.IsNullOrEmpty(path)) return null;
            string dir = Path.GetDirectoryName(Path.Combine(s_folder, path)), name = Path.GetFileName(path);
            if (!Directory.Exists(dir)) return null;
            foreach (string f in Directory.GetFiles(dir))
                if (Path.GetFileNameWithoutExtension(f) == name && !f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) return f;
            return null;
        }

        static Object Asset(string path, string file, Type type)
        {
            string key = type.FullName + "|" + path;
            Object asset;
            if (s_cache.TryGetValue(key, out asset)) return asset;
            string ext = Path.GetExtension(file).ToLowerInvariant(), name = Path.GetFileNameWithoutExtension(file);
            if (type == typeof(Object))
                type = Array.IndexOf(s_audio, ext) >= 0 ? typeof(AudioClip) : Array.IndexOf(s_images, ext) >= 0 ? typeof(Texture2D) : typeof(TextAsset);
            if (type == typeof(AudioClip)) asset = new AudioClip();
            else if (type == typeof(Texture2D) || type == typeof(Texture)) asset = new Texture2D();
            else if (type == typeof(Sprite)) asset = new Sprite();
            else if (type == typeof(TextAsset)) asset = new TextAsset { text = File.ReadAllText(file) };
            else return null;
            asset.m_name = name;
            s_cache[key] = asset;
            return asset;
        }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions s_options = new JsonSerializerOptions
        {
            IncludeFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { FieldsOnly } },
        };

        // Unity's rule: fields only (public, or [SerializeField]), no properties.
        static void FieldsOnly(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            for (int i = info.Properties.Count - 1; i >= 0; i--)
                if (!(info.Properties[i].AttributeProvider is FieldInfo)) info.Properties.RemoveAt(i);
        }

        public static T FromJson<T>(string json)
        {
            T o = JsonSerializer.Deserialize<T>(json, s_options);
            FillNulls(o, 0);
            return o;
        }

        // As Unity, a missing array, list or [Serializable] class is an empty one, never null.
        static void FillNulls(object o, int depth)
        {
            if (o == null || depth > 20 || o.GetType().IsValueType || o is string) return;
            if (o is System.Collections.IEnumerable list)
            {
                foreach (object e in list) FillNulls(e, depth + 1);
                return;
            }
            foreach (FieldInfo f in o.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (f.IsInitOnly) continue;
                Type t = f.FieldType;
                object v = f.GetValue(o);
                if (v == null)
                {
                    if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
                    else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(t);
                    else if (t.IsClass && (t.Attributes & TypeAttributes.Serializable) != 0 && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null) v = Activator.CreateInstance(t);
                    if (v != null) f.SetValue(o, v);
                }
                FillNulls(v, depth + 1);
            }
        }
    }

    /// <summary>Kept in the file EngineHost.Reset names, written on every change; one "type TAB key TAB value" a line.</summary>
    public static class PlayerPrefs
    {
        static readonly SortedDictionary<string, object> s_values = new SortedDictionary<string, object>(StringComparer.Ordinal);
        static string s_path;

        internal static void Open(string path)
        {
            s_path = path;
            s_values.Clear();
            if (path == null || !File.Exists(path)) return;
            foreach (string line in File.ReadAllLines(path))
            {
                string[] p = line.Split('\t');
                if (p.Length != 3) continue;
                string key = Unescape(p[1]), value = Unescape(p[2]);
                int i; float f;
                if (p[0] == "int" && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) s_values[key] = i;
                else if (p[0] == "float" && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) s_values[key] = f;
                else if (p[0] == "string") s_values[key] = value;
            }
        }

        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
        static string Unescape(string s)
        {
            StringBuilder b = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { b.Append(s[i]); continue; }
                char c = s[++i];
                b.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return b.ToString();
        }

        public static void Save()
        {
            if (s_path == null) return;
            StringBuilder b = new StringBuilder();
            foreach (KeyValuePair<string, object> kv in s_values)
            {
                string type = kv.Value is int ? "int" : kv.Value is float ? "float" : "string";
                string value = kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                b.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(value)).Append('\n');
            }
            string dir = Path.GetDirectoryName(Path.GetFullPath(s_path));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            string tmp = s_path + ".tmp";
            File.WriteAllText(tmp, b.ToString());
            File.Move(tmp, s_path, true);
        }

        /// <summary>
        /// Every set rewrites the whole file at once. Unity keeps changes in memory and writes them
        /// only on PlayerPrefs.Save or when the application quits, so here a crash loses nothing
        /// already set.
        /// </summary>
        static void Set(string key, object value) { s_values[key] = value; Save(); }
        static T Get<T>(string key, T fallback) { object v; return s_values.TryGetValue(key, out v) && v is T t ? t : fallback; }

        public static int GetInt(string key) { return Get(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static bool HasKey(string key) { return s_values.ContainsKey(key); }
    }

    public static class Debug
    {
        internal static void Write(string line)
        {
            EngineHost.Log.Add(line);
            Console.Error.WriteLine(line);
        }

        public static void Log(object message) { Write(message == null ? "Null" : message.ToString()); }
        /// <summary>
        /// The "Error: " prefix marks the level inside the plain text of EngineHost.Log. Unity
        /// keeps the level apart and shows the message text unchanged in its console.
        /// </summary>
        public static void LogError(object message) { Write("Error: " + message); }
        public static void LogException(Exception exception) { World.LogException(exception); }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    /// <summary>Marks a method that the editor's context menu (here: the host) can call by menuItem.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContextMenu : Attribute
    {
        public readonly string menuItem;
        public ContextMenu(string itemName) { menuItem = itemName; }
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public sealed class RangeAttribute : PropertyAttribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }
}

namespace UnityEngine.Assertions
{
    /// <summary>A failed assertion is logged, not thrown.</summary>
    public static class Assert
    {
        /// <summary>
        /// The condition is always checked here. In Unity, the Assert methods carry a Conditional
        /// attribute on UNITY_ASSERTIONS, so builds without that symbol drop the call and its
        /// arguments entirely.
        /// </summary>
        public static void IsTrue(bool condition, string message)
        {
            if (!condition) Debug.LogError("Assertion failed. Value was False" + (message == null ? "" : "\n" + message));
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum BlendMode
    {
        SrcAlpha = 5, OneMinusSrcAlpha = 10
    }
}

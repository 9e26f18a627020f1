// Stand-in for the Unity engine's services: Time, Input, Screen, Application, Debug,
// PlayerPrefs (kept in a file under persistentDataPath), JsonUtility (through Newtonsoft.Json)
// and Resources (files under the Resources folder, prefab views, blank placeholders).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float frame)
        {
            deltaTime = frame * timeScale;
            time += deltaTime;
            realtimeSinceStartup += frame;
        }

        internal static void Reset()
        {
            time = deltaTime = realtimeSinceStartup = 0;
            timeScale = 1f;
        }
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static Touch[] touches = new Touch[0];

        // Stand-in only: the touches on the screen from now on, set by the start or a test.
        public static void SetTouches(params Touch[] current)
        {
            touches = current;
            if (current.Length > 0)
                mousePosition = current[0].position;
        }

        public static int touchCount { get { return touches.Length; } }

        public static Touch GetTouch(int index) { return touches[index]; }

        public static Vector3 mousePosition { get; set; }

        // No keyboard or mouse moves here: every axis reads 0.
        public static float GetAxis(string axisName) { return 0f; }
    }

    public static class Screen
    {
        /// <summary>
        /// The screen is fixed at 1280 by 720, unlike Unity, where these report the real display or
        /// window.
        /// </summary>
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height }; } }
    }

    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public enum SystemLanguage
    {
        English = 10,
        Russian = 30
    }

    public static class Application
    {
        static string dataPath = Path.Combine(AppContext.BaseDirectory, "persistent");

        // Settable here: the start and the tests choose the folder.
        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(dataPath); return dataPath; }
            set { dataPath = value; PlayerPrefs.Reset(); }
        }

        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

        /// <summary>
        /// Always Android, whatever system runs the program.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

        /// <summary>
        /// Only logs the address. Nothing is opened.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, JToken> values;

        static string file { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

        static Dictionary<string, JToken> all
        {
            get
            {
                if (values == null)
                    values = File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, JToken>>(File.ReadAllText(file)) : new Dictionary<string, JToken>();
                return values;
            }
        }

        internal static void Reset() { values = null; }

        public static bool HasKey(string key) { return all.ContainsKey(key); }

        public static int GetInt(string key, int defaultValue = 0) { return all.TryGetValue(key, out var v) && v.Type == JTokenType.Integer ? (int)v : defaultValue; }

        public static string GetString(string key, string defaultValue = "") { return all.TryGetValue(key, out var v) && v.Type == JTokenType.String ? (string)v : defaultValue; }

        /// <summary>
        /// Each set writes the whole file at once, unlike Unity, which keeps changes in memory
        /// until Save or quitting.
        /// </summary>
        public static void SetInt(string key, int value) { all[key] = value; Save(); }

        public static void SetString(string key, string value) { all[key] = value; Save(); }

        public static void Save() { File.WriteAllText(file, JsonConvert.SerializeObject(all)); }
    }

    public static class JsonUtility
    {
        // Unity's JsonUtility reads and writes the public fields, not properties, and ignores
        // ISerializable.
        class FieldsOnly : DefaultContractResolver
        {
            public FieldsOnly() { IgnoreSerializableInterface = true; }

            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                // Only public fields are taken, unlike Unity's JsonUtility, which also writes
                // private fields marked SerializeField.
                return objectType.GetFields(BindingFlags.Instance | BindingFlags.Public)
                    .Where(f => !f.IsNotSerialized && !typeof(Object).IsAssignableFrom(f.FieldType) && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                    .Cast<MemberInfo>().ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Writable = true;
                property.Readable = true;
                return property;
            }
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new FieldsOnly(), ObjectCreationHandling = ObjectCreationHandling.Replace };

        public static T FromJson<T>(string json) { return JsonConvert.DeserializeObject<T>(json, settings); }

        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint)
        {
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
        }
    }

    public class TextAsset : Object
    {
        public TextAsset() { }

        internal TextAsset(string text) { this.text = text; }

        public string text { get; private set; } = "";
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> loadedAssets = new Dictionary<string, Object>();

        // Where the game's Resources folder is; the build copies it next to the program.
        public static string root = Path.Combine(AppContext.BaseDirectory, "Resources");

        internal static void Reset() { loadedAssets.Clear(); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            var key = systemTypeInstance.Name + ":" + path;
            if (loadedAssets.TryGetValue(key, out var asset))
                return asset;
            var file = Path.Combine(root, path);
            if (systemTypeInstance == typeof(TextAsset) || (systemTypeInstance == typeof(Object) && !File.Exists(file + ".prefab.json")))
            {
                var textFile = new[] { ".json", ".txt" }.Select(e => file + e).FirstOrDefault(File.Exists);
                if (textFile != null)
                    asset = new TextAsset(File.ReadAllText(textFile)) { name = Path.GetFileName(path) };
                else if (systemTypeInstance == typeof(TextAsset))
                    return null;
            }
            // A missing prefab becomes a blank placeholder object, unlike Unity, which returns
            // null for a path with no asset.
            if (asset == null && (systemTypeInstance == typeof(GameObject) || systemTypeInstance == typeof(Object)))
                asset = File.Exists(file + ".prefab.json") ? PrefabView.Load(JObject.Parse(File.ReadAllText(file + ".prefab.json")), Path.GetFileName(path))
                    : new GameObject(Path.GetFileName(path), true) { isPlaceholder = true };
            // Any engine type with a parameterless constructor gets a new blank instance when no
            // file is found, so a missing sprite or sound never gives null as it would in Unity.
            if (asset == null && typeof(Object).IsAssignableFrom(systemTypeInstance) && systemTypeInstance.GetConstructor(Type.EmptyTypes) != null)
            {
                // Sprites, textures and sounds are blank placeholders.
                asset = (Object)Activator.CreateInstance(systemTypeInstance);
                asset.name = Path.GetFileName(path);
            }
            if (asset != null)
                loadedAssets[key] = asset;
            return asset;
        }
    }

    // A prefab in its plainest working form: {"name", "components": [{"type": full type name,
    // field: value ...}], "children": [...]}; a string given to a field of an engine object type
    // names a child by its path.
    static class PrefabView
    {
        internal static GameObject Load(JObject view, string name)
        {
            GameObject root = null;
            var pending = new List<(Component, JObject)>();
            Engine.Build(() =>
            {
                root = make(view, null, name, pending);
                foreach (var (component, data) in pending)
                    assign(component, data, root);
                foreach (var (component, _) in pending)
                    Engine.FillSerializedFields(component, 1);
            });
            return root;
        }

        static GameObject make(JObject view, GameObject parent, string name, List<(Component, JObject)> pending)
        {
            var go = new GameObject((string)view["name"] ?? name, true);
            if (view["active"] != null)
                go.active = (bool)view["active"];
            if (parent != null)
            {
                go.transform.parentTransform = parent.transform;
                parent.transform.children.Add(go.transform);
            }
            foreach (JObject data in (view["components"] as JArray) ?? new JArray())
            {
                var type = findType((string)data["type"]);
                var component = type == typeof(RectTransform) || type == typeof(Transform) ? go.transform : Engine.Create(type);
                if (component != go.transform)
                    go.attach(component);
                pending.Add((component, data));
            }
            foreach (JObject child in (view["children"] as JArray) ?? new JArray())
                make(child, go, "", pending);
            return go;
        }

        static Type findType(string fullName)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var type = assembly.GetType(fullName);
                if (type != null)
                    return type;
            }
            throw new InvalidOperationException("Unknown component type in a prefab view: " + fullName);
        }

        static void assign(Component component, JObject data, GameObject root)
        {
            foreach (var property in data.Properties().Where(p => p.Name != "type"))
            {
                var type = component.GetType();
                var field = type.GetField(property.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                var prop = field == null ? type.GetProperty(property.Name, BindingFlags.Instance | BindingFlags.Public) : null;
                var valueType = field?.FieldType ?? prop?.PropertyType ?? throw new InvalidOperationException(type + " has no member " + property.Name);
                var value = convert(property.Value, valueType, root);
                if (field != null)
                    field.SetValue(component, value);
                else
                    prop.SetValue(component, value);
            }
        }

        static object convert(JToken token, Type type, GameObject root)
        {
            if (typeof(Object).IsAssignableFrom(type) && token.Type == JTokenType.String)
            {
                var path = (string)token;
                var target = path == "" ? root.transform : root.transform.Find(path);
                if (target == null)
                    throw new InvalidOperationException("A prefab view names no child " + path);
                return type == typeof(GameObject) ? target.gameObject : (object)target.gameObject.GetComponent(type);
            }
            if (token is JArray array && (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))))
            {
                var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = array.Select(t => convert(t, element, root)).ToList();
                if (type.IsArray)
                {
                    var result = Array.CreateInstance(element, items.Count);
                    for (int i = 0; i < items.Count; i++)
                        result.SetValue(items[i], i);
                    return result;
                }
                var list = (System.Collections.IList)Activator.CreateInstance(type);
                foreach (var item in items)
                    list.Add(item);
                return list;
            }
            return token.ToObject(type);
        }
    }
}

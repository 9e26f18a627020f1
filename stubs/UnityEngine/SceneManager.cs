// Stand-in for UnityEngine.SceneManagement. No scene file is written: the start and the tests
// register each scene by name with the components on its objects, and a load makes those
// objects (with a root camera) and fills their unassigned references with blank placeholders.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        internal readonly int handle;

        internal Scene(int handle) { this.handle = handle; }

        public string name { get { return SceneManager.NameOf(handle); } }

        public bool isLoaded { get { return SceneManager.loaded.ContainsKey(handle); } }

        // The scene's place in the registration when it is loaded, else -1.
        public int buildIndex
        {
            get
            {
                var sceneName = name;
                return isLoaded && handle != SceneManager.dontDestroyOnLoadHandle ? SceneManager.registered.FindIndex(r => r.name == sceneName) : -1;
            }
        }

        public GameObject[] GetRootGameObjects()
        {
            int h = handle;
            return Engine.liveObjects.Where(go => go.transform.parent == null && go.sceneHandle == h).ToArray();
        }

        public static bool operator ==(Scene lhs, Scene rhs) { return lhs.handle == rhs.handle; }

        public static bool operator !=(Scene lhs, Scene rhs) { return lhs.handle != rhs.handle; }

        public override bool Equals(object other) { return other is Scene s && s.handle == handle; }

        public override int GetHashCode() { return handle; }
    }

    public static class SceneManager
    {
        internal const int dontDestroyOnLoadHandle = -1;
        internal static readonly Dictionary<int, string> loaded = new Dictionary<int, string>();
        internal static readonly List<(string name, List<(string path, Type type)> objects)> registered = new List<(string, List<(string, Type)>)>();
        internal static readonly List<(string scene, string path, string field, object value)> values = new List<(string, string, string, object)>();
        internal static int activeHandle;
        static int nextHandle;

        public static event UnityAction<Scene, Scene> activeSceneChanged;

        static SceneManager() { Reset(); }

        internal static void Reset()
        {
            loaded.Clear();
            activeSceneChanged = null;
            loaded[dontDestroyOnLoadHandle] = "DontDestroyOnLoad";
            activeHandle = ++nextHandle;
            loaded[activeHandle] = "";
        }

        internal static string NameOf(int handle)
        {
            return loaded.TryGetValue(handle, out var name) ? name : "";
        }

        // Stand-in only: what the scene of this name holds. Each entry puts a component on the
        // object at its path ("Managers/MapCreatorManager"), making the objects on the way; an
        // entry with no component makes the object at its path start inactive.
        public static void RegisterScene(string name, params (string path, Type component)[] objects)
        {
            registered.RemoveAll(r => r.name == name);
            values.RemoveAll(v => v.scene == name);
            registered.Add((name, objects.ToList()));
        }

        // Stand-in only: a value that the scene of this name gives a field of the components on
        // the object at this path, as a scene file holds it.
        public static void SetValue(string sceneName, string path, string field, object value)
        {
            values.Add((sceneName, path, field, value));
        }

        // Stand-in only: a scene whose components each sit on a root object named after its type.
        public static void RegisterScene(string name, params Type[] components)
        {
            RegisterScene(name, components.Select(t => (t.Name, t)).ToArray());
        }

        public static Scene GetActiveScene() { return new Scene(activeHandle); }

        public static Scene GetSceneByName(string name)
        {
            foreach (var pair in loaded)
                if (pair.Value == name && pair.Key != dontDestroyOnLoadHandle)
                    return new Scene(pair.Key);
            return new Scene(0);
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded || scene.handle == dontDestroyOnLoadHandle)
                return false;
            var previous = GetActiveScene();
            activeHandle = scene.handle;
            if (previous != scene)
                activeSceneChanged?.Invoke(previous, scene);
            return true;
        }

        // The load happens at the start of the frame after the next.
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!registered.Exists(r => r.name == sceneName))
            {
                Debug.Log("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            var op = new AsyncOperation();
            op.run = () => load(sceneName, mode);
            // As in Unity, loading takes at least one whole frame after the one that asks.
            op.frame = Engine.frame + 2;
            Engine.pendingLoads.Add(op);
            return op;
        }

        static void load(string sceneName, LoadSceneMode mode)
        {
            var previous = GetActiveScene();
            if (mode == LoadSceneMode.Single)
                foreach (var handle in loaded.Keys.Where(h => h != dontDestroyOnLoadHandle).ToList())
                {
                    foreach (var root in new Scene(handle).GetRootGameObjects())
                        Engine.DestroyNow(root);
                    loaded.Remove(handle);
                }

            int created = ++nextHandle;
            loaded[created] = sceneName;
            int outer = activeHandle;
            activeHandle = created;
            Engine.Build(() =>
            {
                new GameObject("Main Camera").AddComponent<Camera>();
                var components = new List<Component>();
                foreach (var (path, type) in registered.First(r => r.name == sceneName).objects)
                {
                    var go = objectAt(path);
                    // An entry without a component: the object starts inactive.
                    if (type == null)
                    {
                        go.active = false;
                        continue;
                    }
                    var component = Engine.Create(type);
                    go.attach(component);
                    foreach (var v in values.Where(v => v.scene == sceneName && v.path == path))
                        type.GetField(v.field)?.SetValue(component, v.value);
                    components.Add(component);
                    Engine.Activate(new[] { component });
                }
                foreach (var component in components)
                    Engine.FillSerializedFields(component, 0);
            });
            activeHandle = mode == LoadSceneMode.Single ? created : outer;
            if (mode == LoadSceneMode.Single && loaded.ContainsKey(previous.handle) == false)
                activeSceneChanged?.Invoke(previous, new Scene(created));
        }

        static GameObject objectAt(string path)
        {
            GameObject current = null;
            foreach (var part in path.Split('/'))
            {
                GameObject next;
                if (current == null)
                    next = new Scene(activeHandle).GetRootGameObjects().FirstOrDefault(go => go.name == part);
                else
                    next = current.transform.children.Select(t => t.gameObject).FirstOrDefault(go => go.name == part);
                if (next == null)
                {
                    next = new GameObject(part);
                    if (current != null)
                        next.transform.SetParent(current.transform, false);
                }
                current = next;
            }
            return current;
        }
    }
}

// Stand-in for the Unity engine's player loop, written for the start (stubs/Player) and the
// tests: it holds the live objects, sends the MonoBehaviour messages (Awake, OnEnable, Start,
// Update, OnDisable, OnDestroy), runs Invoke calls and coroutines frame by frame, destroys
// objects at the end of a frame, clones objects for Instantiate and fills the serialized
// references that no scene file assigns with blank placeholders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        // Seconds of game time one frame takes.
        public static float frameTime = 1f / 30f;

        // Exceptions thrown by messages, Invoke calls and coroutines: Unity logs them and goes on.
        public static readonly List<Exception> errors = new List<Exception>();

        internal static readonly List<GameObject> liveObjects = new List<GameObject>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<AsyncOperation> pendingLoads = new List<AsyncOperation>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static List<Component> deferredActivation;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly HashSet<(Type, string)> unassigned = new HashSet<(Type, string)>();

        internal static int frame;

        internal sealed class Invocation
        {
            internal MonoBehaviour target;
            internal string method;
            internal float due;
            internal float repeat;
        }

        // Runs one frame: scene loads, Start, Update, Invoke calls, coroutines, then destruction.
        public static void Step()
        {
            frame++;
            Time.Advance(frameTime);

            foreach (var op in pendingLoads.Where(op => op.frame <= frame).ToArray())
            {
                pendingLoads.Remove(op);
                op.run();
                op.isDone = true;
            }

            RunStarts();

            foreach (var go in liveObjects.ToArray())
            {
                if (!go.activeInHierarchy)
                    continue;
                // Only Update is sent here each frame; Unity also sends FixedUpdate and LateUpdate
                // to enabled, started behaviours.
                foreach (var c in go.components.ToArray())
                    if (c is MonoBehaviour mb && mb.enabled && mb.started && !mb.destroyed && mb.gameObject.activeInHierarchy)
                        Send(mb, "Update");
            }

            foreach (var inv in invokes.ToArray())
            {
                if (!invokes.Contains(inv) || Time.time < inv.due)
                    continue;
                if (inv.repeat < 0)
                    invokes.Remove(inv);
                else
                    inv.due += Math.Max(inv.repeat, 0.0001f);
                Send(inv.target, inv.method);
            }

            foreach (var c in coroutines.ToArray())
                if (!c.done && !(c.waitingFor is WaitForEndOfFrame) && isReady(c))
                    Advance(c);
            foreach (var c in coroutines.ToArray())
                if (!c.done && c.waitingFor is WaitForEndOfFrame)
                    Advance(c);

            foreach (var o in pendingDestroy.ToArray())
            {
                pendingDestroy.Remove(o);
                DestroyNow(o);
            }
        }

        // Runs frames until this much unscaled time has passed.
        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / frameTime));
            for (int i = 0; i < frames; i++)
                Step();
        }

        // Destroys every object, as on quitting, and starts an empty world.
        public static void Reset()
        {
            // What OnDestroy handlers make on the way (a singleton asked for again) goes too.
            for (int pass = 0; pass < 10 && liveObjects.Count > 0; pass++)
                foreach (var go in liveObjects.Where(go => go.transform.parent == null).ToArray())
                    DestroyNow(go);
            liveObjects.Clear();
            invokes.Clear();
            coroutines.Clear();
            pendingStart.Clear();
            pendingDestroy.Clear();
            pendingLoads.Clear();
            errors.Clear();
            frame = 0;
            Time.Reset();
            Input.SetTouches();
            SceneManager.Reset();
            Resources.Reset();
            PlayerPrefs.Reset();
            UnityEngine.EventSystems.EventSystem.current = null;
            Purchasing.UnityPurchasing.TakePayment();
            Social.Reset();
        }

        internal static void LogException(Exception e)
        {
            if (e is TargetInvocationException t && t.InnerException != null)
                e = t.InnerException;
            errors.Add(e);
            // Errors go to the standard error stream and to this list; Unity writes them to its
            // console as Debug.LogException does.
            Console.Error.WriteLine(e);
        }

        static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var found))
                return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (found != null)
                    break;
            }
            methods[(type, name)] = found;
            return found;
        }

        // Calls a message or an invoked method by name, as Unity does: an exception is logged.
        internal static void Send(MonoBehaviour target, string message)
        {
            var method = FindMethod(target.GetType(), message);
            if (method == null)
                return;
            try
            {
                // Any message or invoked method that returns an IEnumerator is run as a coroutine
                // here, Awake and Update included; Unity runs Start that way but ignores the
                // IEnumerator returned by Awake or Update.
                var result = method.Invoke(target, null);
                if (result is IEnumerator routine && target.gameObject.activeInHierarchy)
                    StartCoroutine(target, routine);
            }
            catch (Exception e)
            {
                LogException(e);
            }
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 10 && pendingStart.Count > 0; pass++)
            {
                int before = pendingStart.Count;
                foreach (var mb in pendingStart.ToArray())
                {
                    if (mb.destroyed || mb.started)
                    {
                        pendingStart.Remove(mb);
                        continue;
                    }
                    if (!mb.enabled || !mb.gameObject.activeInHierarchy)
                        continue;
                    pendingStart.Remove(mb);
                    mb.started = true;
                    Send(mb, "Start");
                }
                // A pass that starts or drops nothing leaves the next one nothing to do.
                if (pendingStart.Count == before)
                    break;
            }
        }

        // The MonoBehaviours under an object that are active in the hierarchy.
        internal static List<MonoBehaviour> ActiveBehaviours(GameObject go)
        {
            var list = new List<MonoBehaviour>();
            if (go.activeInHierarchy)
                foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>(false))
                    list.Add(mb);
            return list;
        }

        // Sends OnDisable or Awake and OnEnable to what a change of activity turned off or on.
        internal static void ApplyActivation(GameObject go, List<MonoBehaviour> before)
        {
            var after = ActiveBehaviours(go);
            foreach (var mb in before.Where(b => !after.Contains(b)))
            {
                StopCoroutines(mb, null);
                if (mb.enabled && mb.awoken)
                    Send(mb, "OnDisable");
            }
            Activate(after.Where(b => !before.Contains(b)).Cast<Component>().ToList());
        }

        internal static void Activate(IList<Component> components)
        {
            if (deferredActivation != null)
            {
                deferredActivation.AddRange(components);
                return;
            }
            foreach (var c in components)
            {
                if (!(c is MonoBehaviour mb) || mb.destroyed || !mb.gameObject.activeInHierarchy)
                    continue;
                if (!mb.awoken)
                {
                    mb.awoken = true;
                    Send(mb, "Awake");
                }
                if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy)
                {
                    Send(mb, "OnEnable");
                    if (!mb.started && !pendingStart.Contains(mb))
                        pendingStart.Add(mb);
                }
            }
        }

        internal static void EnableChanged(MonoBehaviour mb, bool enabled)
        {
            // This does not check whether the object is active, so a woken behaviour on an
            // inactive object still gets OnDisable; Unity sends OnDisable only to a behaviour that
            // was enabled on an active object.
            if (enabled)
                Activate(new Component[] { mb });
            else if (mb.awoken)
                Send(mb, "OnDisable");
        }

        // Builds objects without messages; Awake and OnEnable follow once all are built.
        internal static void Build(Action build)
        {
            var outer = deferredActivation;
            var collected = new List<Component>();
            deferredActivation = collected;
            try
            {
                build();
            }
            finally
            {
                deferredActivation = outer;
            }
            Activate(collected);
        }

        #region Coroutines and Invoke

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var c in coroutines.Where(c => c.owner == owner && (routine == null || c.stack.Contains(routine))).ToArray())
            {
                c.done = true;
                coroutines.Remove(c);
            }
        }

        static bool isReady(Coroutine c)
        {
            switch (c.waitingFor)
            {
                case WaitForSeconds _:
                    return Time.time >= c.resumeAt;
                case AsyncOperation op:
                    return op.isDone;
                case Coroutine other:
                    return other.done;
                default:
                    return frame >= c.readyFrame;
            }
        }

        static void Advance(Coroutine c)
        {
            while (true)
            {
                if (c.owner.destroyed)
                {
                    c.done = true;
                    coroutines.Remove(c);
                    return;
                }
                var top = c.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    LogException(e);
                    moved = false;
                    c.stack.Clear();
                }
                if (c.done)
                    return;
                if (!moved)
                {
                    if (c.stack.Count > 0)
                        c.stack.Pop();
                    if (c.stack.Count == 0)
                    {
                        c.done = true;
                        coroutines.Remove(c);
                        return;
                    }
                    continue;
                }
                var yielded = top.Current;
                if (yielded is IEnumerator inner)
                {
                    c.stack.Push(inner);
                    continue;
                }
                c.waitingFor = yielded;
                c.readyFrame = frame + 1;
                if (yielded is WaitForSeconds wait)
                    c.resumeAt = Time.time + wait.seconds;
                return;
            }
        }

        internal static void AddInvoke(MonoBehaviour target, string method, float time, float repeat)
        {
            invokes.Add(new Invocation { target = target, method = method, due = Time.time + time, repeat = repeat });
        }

        #endregion

        #region Destruction

        internal static void ScheduleDestroy(Object obj)
        {
            if (obj != null && !pendingDestroy.Contains(obj))
                pendingDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            // A Transform passed here is left as it is, with no message; Unity logs an error when
            // asked to destroy a Transform.
            if (obj == null)
                return;
            if (obj is GameObject go)
            {
                var behaviours = go.GetComponentsInChildren<MonoBehaviour>(true);
                bool wasActive = go.activeInHierarchy;
                foreach (var mb in behaviours)
                    if (wasActive && mb.enabled && mb.awoken && mb.gameObject.activeInHierarchy)
                        Send(mb, "OnDisable");
                foreach (var mb in behaviours)
                    if (mb.awoken)
                        Send(mb, "OnDestroy");
                if (go.transform.parent != null)
                    go.transform.parent.children.Remove(go.transform);
                markDestroyed(go);
            }
            else if (obj is Component c && !(obj is Transform))
            {
                if (c is MonoBehaviour mb)
                {
                    if (mb.enabled && mb.awoken && mb.gameObject.activeInHierarchy)
                        Send(mb, "OnDisable");
                    if (mb.awoken)
                        Send(mb, "OnDestroy");
                    forget(mb);
                }
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else if (!(obj is Transform))
            {
                obj.destroyed = true;
            }
        }

        static void markDestroyed(GameObject go)
        {
            foreach (var child in go.transform.children.ToArray())
                markDestroyed(child.gameObject);
            foreach (var c in go.components)
            {
                if (c is MonoBehaviour mb)
                    forget(mb);
                c.destroyed = true;
            }
            go.destroyed = true;
            liveObjects.Remove(go);
        }

        static void forget(MonoBehaviour mb)
        {
            StopCoroutines(mb, null);
            invokes.RemoveAll(i => i.target == mb);
            pendingStart.Remove(mb);
        }

        #endregion

        #region Creation, cloning and placeholders

        // Stand-in only: public fields that the game's scenes leave empty, because the game
        // itself sets them while it runs; they get no placeholder.
        public static void LeaveUnassigned(Type type, params string[] fields)
        {
            foreach (var field in fields)
                unassigned.Add((type, field));
        }

        internal static Component Create(Type type)
        {
            return (Component)Activator.CreateInstance(type, true);
        }

        internal static bool IsEngineType(Type type)
        {
            return type.Assembly == typeof(Engine).Assembly;
        }

        // Fields that Unity serializes on a game component: public, not static, not readonly,
        // not [NonSerialized], not delegates.
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            // Private fields marked [SerializeField] are left out here, though Unity serializes
            // them, and a public field of a type Unity cannot serialize, such as a Dictionary, is
            // taken in.
            return type.GetFields(BindingFlags.Instance | BindingFlags.Public)
                .Where(f => !f.IsInitOnly && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType));
        }

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null)
                throw new ArgumentException("The Object you want to instantiate is null.");
            var sourceObject = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceObject == null)
                return original.ShallowCopy();

            var map = new Dictionary<Object, Object>();
            GameObject clone = null;
            Build(() =>
            {
                clone = cloneTree(sourceObject, map);
                clone.name = sourceObject.name + "(Clone)";
                if (parent != null)
                {
                    clone.transform.parentTransform = parent;
                    parent.children.Add(clone.transform);
                }
                if (position.HasValue)
                {
                    clone.transform.position = position.Value;
                    clone.transform.rotation = rotation ?? Quaternion.identity;
                }
                else if (parent != null && worldPositionStays)
                {
                    // Only the world position is carried over when worldPositionStays is true;
                    // Unity also keeps the world rotation and scale.
                    clone.transform.position = sourceObject.transform.position;
                }
                foreach (var pair in map)
                    if (pair.Key is Component from && !(from is Transform))
                        copyFields(from, (Component)pair.Value, map);
                if (!clone.activeInHierarchy)
                    return;
                foreach (var c in clone.GetComponentsInChildren<MonoBehaviour>(false))
                    deferredActivation.Add(c);
            });
            return original is GameObject ? clone : map[original];
        }

        static GameObject cloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { active = source.active, layer = source.layer, isPlaceholder = source.isPlaceholder };
            map[source] = copy;
            var from = (RectTransform)source.transform;
            var to = (RectTransform)copy.transform;
            map[from] = to;
            to.localPosition = from.localPosition;
            to.localRot = from.localRot;
            to.localScale = from.localScale;
            to.anchoredPosition = from.anchoredPosition;
            to.sizeDelta = from.sizeDelta;
            foreach (var c in source.components.Skip(1))
            {
                var component = Create(c.GetType());
                copy.attach(component);
                map[c] = component;
            }
            foreach (var child in source.transform.children)
            {
                var childCopy = cloneTree(child.gameObject, map);
                childCopy.transform.parentTransform = to;
                to.children.Add(childCopy.transform);
            }
            return copy;
        }

        static void copyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                IEnumerable<FieldInfo> fields;
                if (IsEngineType(t))
                    fields = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => !typeof(UnityEngine.Events.UnityEventBase).IsAssignableFrom(f.FieldType));
                else
                    fields = SerializedFields(t).Where(f => f.DeclaringType == t);
                foreach (var f in fields)
                    f.SetValue(to, remap(f.GetValue(from), map));
            }
            if (from is Behaviour b)
                ((Behaviour)to).isEnabled = b.isEnabled;
        }

        static object remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o)
                return o != null && map.TryGetValue(o, out var mapped) ? mapped : value;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                    copy.SetValue(remap(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list)
                    copy.Add(remap(item, map));
                return copy;
            }
            // Values that are neither Objects, arrays nor generic lists, such as instances of
            // serializable classes, are shared with the original; Unity's Instantiate gives the
            // clone its own copy of them.
            return value;
        }

        internal static GameObject BlankChild(GameObject parent, string name)
        {
            var child = new GameObject(name, parent.isAsset) { isPlaceholder = true };
            child.transform.parentTransform = parent.transform;
            parent.transform.children.Add(child.transform);
            return child;
        }

        internal static Component AddBlankComponent(GameObject go, Type type)
        {
            Component component = null;
            Build(() =>
            {
                component = Create(type);
                go.attach(component);
                // Unity's AddComponent leaves the new component's references null; here they are
                // filled as for a component in a scene.
                FillSerializedFields(component, 1);
                if (!go.isAsset)
                    deferredActivation.Add(component);
            });
            return component;
        }

        // Gives the serialized references of a game component that nothing assigned a blank
        // placeholder each; arrays and lists are left empty, or hold the children of the child
        // the scene holds under the field's name. A reference to another game component takes
        // the one of that type in the same scene, if there is one.
        internal static void FillSerializedFields(Component component, int depth)
        {
            var type = component.GetType();
            if (IsEngineType(type))
                return;
            foreach (var f in SerializedFields(type))
            {
                // Unity leaves an unassigned reference null and an unassigned array or list empty;
                // here references are looked up by the field's name or given blank objects.
                if (unassigned.Contains((f.DeclaringType, f.Name)))
                    continue;
                var fieldType = f.FieldType;
                object value = null;
                // An object that the scene holds under the field's name is what the field names:
                // the nearest below the component, else one elsewhere in the scene.
                var named = below(component.transform, f.Name)?.gameObject ?? sceneObject(component.gameObject, f.Name);
                bool isList = fieldType.IsArray || (fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>));
                var current = f.GetValue(component);
                if (current != null && !(isList && named != null && ((IList)current).Count == 0))
                    continue;
                if (isList)
                {
                    var element = fieldType.IsArray ? fieldType.GetElementType() : fieldType.GetGenericArguments()[0];
                    var items = (named == null ? new List<Transform>() : named.transform.children)
                        .Select(c => element == typeof(GameObject) ? (object)c.gameObject : c.gameObject.GetComponent(element))
                        .Where(item => item != null && element.IsInstanceOfType(item)).ToList();
                    var list = fieldType.IsArray ? (IList)Array.CreateInstance(element, items.Count) : (IList)Activator.CreateInstance(fieldType);
                    for (int i = 0; i < items.Count; i++)
                        if (fieldType.IsArray)
                            list[i] = items[i];
                        else
                            list.Add(items[i]);
                    value = list;
                }
                else if (fieldType == typeof(GameObject) || fieldType == typeof(Object))
                    value = named ?? BlankChild(component.gameObject, f.Name);
                else if (typeof(Component).IsAssignableFrom(fieldType) && named != null && named.GetComponent(fieldType) != null)
                    value = named.GetComponent(fieldType);
                else if (typeof(Component).IsAssignableFrom(fieldType) && !fieldType.IsAbstract)
                {
                    if (!IsEngineType(fieldType))
                    {
                        value = sameTree(component.gameObject, fieldType);
                        if (value == null && depth < 3)
                        {
                            var holder = BlankChild(component.gameObject, f.Name);
                            var created = Create(fieldType);
                            holder.attach(created);
                            FillSerializedFields(created, depth + 1);
                            if (!holder.isAsset)
                                Activate(new[] { created });
                            value = created;
                        }
                    }
                    else
                        value = BlankChild(component.gameObject, f.Name).GetComponent(fieldType);
                }
                else if (typeof(Object).IsAssignableFrom(fieldType) && !fieldType.IsAbstract && fieldType.GetConstructor(Type.EmptyTypes) != null)
                {
                    var blank = (Object)Activator.CreateInstance(fieldType);
                    blank.name = f.Name;
                    value = blank;
                }
                if (value != null)
                    f.SetValue(component, value);
            }
        }

        static Transform below(Transform parent, string name)
        {
            for (var level = parent.children.ToList(); level.Count > 0; level = level.SelectMany(t => t.children).ToList())
                if (level.FirstOrDefault(t => t.name == name) is Transform found)
                    return found;
            return null;
        }

        // An object the scene holds (not a placeholder) under this name, a root object first.
        static GameObject sceneObject(GameObject near, string name)
        {
            var root = near.transform.root.gameObject;
            return root.isAsset ? null : liveObjects.Where(go => go.name == name && !go.isPlaceholder && go.transform.root.gameObject.sceneHandle == root.sceneHandle)
                .OrderBy(go => go.transform.parent == null ? 0 : 1).FirstOrDefault();
        }

        // A component of this type on a root object of the same scene.
        internal static Component OnSceneRoot(GameObject near, Type type)
        {
            var root = near.transform.root.gameObject;
            return liveObjects.Where(go => !root.isAsset && go.transform.parent == null && go.sceneHandle == root.sceneHandle)
                .SelectMany(go => go.components).FirstOrDefault(type.IsInstanceOfType);
        }

        // A component of this type in the same scene (or the same asset).
        static Component sameTree(GameObject near, Type type)
        {
            var root = near.transform.root.gameObject;
            if (root.isAsset)
                return root.GetComponentsInChildren<Component>(true).FirstOrDefault(type.IsInstanceOfType);
            foreach (var go in liveObjects)
                if (go.transform.root.gameObject.sceneHandle == root.sceneHandle)
                    foreach (var c in go.components)
                        if (type.IsInstanceOfType(c))
                            return c;
            return null;
        }

        #endregion
    }
}

// Stand-in for the Unity engine's object model (Object, GameObject, Component, Behaviour,
// Transform, RectTransform): a plain object tree with components, no rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        internal int instanceId = ++nextId;
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get { return objectName; } set { objectName = value; } }

        // A destroyed object compares equal to null, as in Unity.
        static bool isNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static bool operator ==(Object x, Object y)
        {
            if (isNull(x) || isNull(y))
                return isNull(x) && isNull(y);
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }

        public static implicit operator bool(Object exists) { return !isNull(exists); }

        public override bool Equals(object other) { return other == null ? destroyed : ReferenceEquals(this, other); }

        public override int GetHashCode() { return instanceId; }

        public override string ToString() { return name; }

        internal Object ShallowCopy()
        {
            var copy = (Object)MemberwiseClone();
            copy.instanceId = ++nextId;
            return copy;
        }

        public static void Destroy(Object obj) { Engine.ScheduleDestroy(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null)
                return;
            // Unity warns for a child object and keeps nothing; here the child's root is kept
            // instead.
            var root = go.transform.root.gameObject;
            root.sceneHandle = SceneManager.dontDestroyOnLoadHandle;
        }

        public static Object Instantiate(Object original) { return Engine.Clone(original, null, false, null, null); }

        public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Clone(original, null, false, null, null); }

        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Engine.Clone(original, parent, false, null, null); }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Engine.Clone(original, parent, worldPositionStays, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Engine.Clone(original, null, true, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Engine.Clone(original, parent, true, position, rotation);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var go in Engine.liveObjects.ToList())
                if (go.activeInHierarchy)
                    foreach (var c in go.components)
                        if (c is T found)
                            return found;
            return null;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        internal int sceneHandle;
        // An asset (a loaded prefab) lives outside every scene and gets no messages.
        internal bool isAsset;
        // A blank placeholder hands out a blank component (or the scene's manager of that type)
        // or a named child when asked for one.
        internal bool isPlaceholder;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false) { }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            // Every object gets a RectTransform here, where Unity gives a new object a plain
            // Transform.
            attach(new RectTransform());
            if (!asset)
            {
                sceneHandle = SceneManager.activeHandle;
                Engine.liveObjects.Add(this);
            }
        }

        public Transform transform { get { return (Transform)components[0]; } }

        public GameObject gameObject { get { return this; } }

        public int layer { get; set; }

        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get
            {
                if (isAsset || destroyed || !active)
                    return false;
                var parent = transform.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public Scene scene { get { return new Scene(transform.root.gameObject.sceneHandle); } }

        public void SetActive(bool value)
        {
            if (active == value)
                return;
            var before = Engine.ActiveBehaviours(this);
            active = value;
            Engine.ApplyActivation(this, before);
        }

        internal void attach(Component component)
        {
            component.owner = this;
            components.Add(component);
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
                if (type.IsInstanceOfType(c))
                    return c;
            // A game component that a root object of the scene holds (a manager) is that one.
            if (isPlaceholder && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
                return (Engine.IsEngineType(type) ? null : Engine.OnSceneRoot(this, type)) ?? Engine.AddBlankComponent(this, type);
            return null;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            var component = Engine.Create(componentType);
            attach(component);
            Engine.Activate(new[] { component });
            return component;
        }

        public T GetComponentInParent<T>()
        {
            // Inactive objects are searched too; Unity by default skips components on inactive
            // objects.
            for (var t = transform; t != null; t = t.parent)
                foreach (var c in t.gameObject.components)
                    if (c is T found)
                        return found;
            return default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var result = new List<T>();
            collect(this, includeInactive, result);
            return result.ToArray();
        }

        static void collect<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.activeInHierarchy)
                return;
            foreach (var c in go.components)
                if (c is T found)
                    result.Add(found);
            foreach (var child in go.transform.children)
                collect(child.gameObject, includeInactive, result);
        }

        public static GameObject Find(string name)
        {
            // Matches whole names only; Unity also reads a name holding '/' as a path.
            return Engine.liveObjects.FirstOrDefault(go => go.name == name && go.activeInHierarchy);
        }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }

    public class Component : Object
    {
        internal GameObject owner;

        // As in Unity, a destroyed component no longer reaches its object.
        public GameObject gameObject
        {
            get
            {
                if (destroyed)
                    throw new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.");
                return owner;
            }
        }

        public Transform transform { get { return gameObject.transform; } }

        public override string name { get { return owner.name; } set { owner.name = value; } }

        public T GetComponent<T>() { return owner.GetComponent<T>(); }

        public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return owner.GetComponentsInChildren<T>(includeInactive); }
    }

    public class Behaviour : Component
    {
        internal bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value)
                    return;
                isEnabled = value;
                if (this is MonoBehaviour mono && owner.activeInHierarchy)
                    Engine.EnableChanged(mono, value);
            }
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 local;
        internal Quaternion localRot = Quaternion.identity;
        Vector3 scale = new Vector3(1, 1, 1);

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        public Transform root { get { return parentTransform == null ? this : parentTransform.root; } }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index) { return children[index]; }

        Vector3 lossyScale { get { return parentTransform == null ? scale : Vector3.Scale(parentTransform.lossyScale, scale); } }

        public Vector3 localPosition { get { return local; } set { local = value; } }

        public Vector3 position
        {
            // Parent rotation is ignored, so a rotated parent does not turn its children's offsets
            // as Unity does. A parent at (1,0,0) with scale 2 and a local position of (1,1,0)
            // gives (3,2,0).
            get { return parentTransform == null ? local : parentTransform.position + Vector3.Scale(parentTransform.lossyScale, local); }
            set { local = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? localRot : parentTransform.rotation * localRot; }
            set { localRot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 localScale { get { return scale; } set { scale = value; } }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            var s = lossyScale;
            // Undoes position and scale but not rotation, unlike Unity; an axis with zero scale
            // maps to 0.
            var d = position - this.position;
            return new Vector3(s.x == 0 ? 0 : d.x / s.x, s.y == 0 ? 0 : d.y / s.y, s.z == 0 ? 0 : d.z / s.z);
        }

        public void Translate(float x, float y, float z) { position += new Vector3(x, y, z); }

        public void SetParent(Transform parent) { SetParent(parent, true); }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            var worldPos = position;
            var worldRot = rotation;
            var before = Engine.ActiveBehaviours(owner);
            // An object taken out of its parent stays in the scene it was in.
            var sceneOfRoot = root.gameObject.sceneHandle;
            if (parentTransform != null)
                parentTransform.children.Remove(this);
            parentTransform = parent;
            if (parent != null)
                parent.children.Add(this);
            else
                owner.sceneHandle = sceneOfRoot;
            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
            }
            Engine.ApplyActivation(owner, before);
        }

        public int GetSiblingIndex()
        {
            // A root reports 0 and cannot be moved by SetSiblingIndex; Unity orders root objects
            // within their scene.
            return parentTransform == null ? 0 : parentTransform.children.IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            if (parentTransform == null)
                return;
            var list = parentTransform.children;
            list.Remove(this);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
        }

        // Finds a child by name or by a path of names ("Frame/Close"); a blank placeholder makes
        // the child it is asked for.
        public Transform Find(string n)
        {
            var current = this;
            foreach (var part in n.Split('/'))
            {
                var next = current.children.FirstOrDefault(c => c.name == part);
                if (next == null)
                {
                    if (!current.owner.isPlaceholder)
                        return null;
                    next = Engine.BlankChild(current.owner, part).transform;
                }
                current = next;
            }
            return current;
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < children.Count; i++)
                yield return children[i];
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }

        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);

        public Vector2 offsetMin
        {
            // Assumes the pivot at the centre; Unity subtracts sizeDelta scaled by the pivot.
            get { return anchoredPosition - sizeDelta * 0.5f; }
            set { var max = offsetMax; sizeDelta = max - value; anchoredPosition = (max + value) * 0.5f; }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + sizeDelta * 0.5f; }
            set { var min = offsetMin; sizeDelta = value - min; anchoredPosition = (min + value) * 0.5f; }
        }

        /// <summary>
        /// Size comes from sizeDelta alone with a centred pivot; Unity also takes the anchors and
        /// the parent's size into account.
        /// </summary>
        public Rect rect { get { return new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y); } }
    }
}

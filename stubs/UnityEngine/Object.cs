// Stand-in for the Unity engine's object model (Object, GameObject, Component, Behaviour, Transform,
// RectTransform): a plain copy that lets the game's scripts run; the engine itself is not rebuilt.
// Every Transform is a RectTransform here, and GetComponent(s)InChildren also looks at inactive children.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull == bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return o != null; }

        public override string ToString() { return name; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (obj is null) return;
            if (t <= 0) Engine.pendingDestroy.Add(obj);
            else Engine.Delay(t, () => Engine.pendingDestroy.Add(obj));
        }

        public static void DontDestroyOnLoad(Object obj)
        {
            ((obj as Component)?.gameObject ?? (GameObject)obj).dontDestroy = true;
        }

        /// <summary>
        /// Only GameObjects can be copied here, since a component argument fails the cast with
        /// InvalidCastException; Unity also takes a component, copies its whole GameObject and
        /// returns the copied component.
        /// </summary>
        public static Object Instantiate(Object original) { return Copy((GameObject)original); }

        public static T Instantiate<T>(T original) where T : Object { return (T)(Object)Copy((GameObject)(Object)original); }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            var go = Copy((GameObject)original);
            go.transform.position = position;
            go.transform.rotation = rotation;
            return go;
        }

        // Deep copy of a GameObject hierarchy: each component's fields are copied, and references that
        // point inside the copied hierarchy are remapped to the copy.
        static GameObject Copy(GameObject source)
        {
            var map = new Dictionary<object, object>();
            var copy = CloneTree(source, map);
            foreach (var pair in map.ToArray())
                if (pair.Value is Component c && !(c is Transform)) Remap(c, map);
            copy.name = source.name + "(Clone)";
            copy.Register();
            if (copy.activeSelf) copy.Propagate(true);
            return copy;
        }

        static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name, false) { tag = source.tag, layer = source.layer, activeSelf = source.activeSelf };
            map[source] = go;
            foreach (var c in source.components)
            {
                // MemberwiseClone copies every field, private ones too, and Remap later renews
                // only Object references, UnityEvents, arrays and generic lists, so any other
                // class held in a field stays shared with the original; Unity's Instantiate copies
                // through serialization, giving the copy its own serialized values and leaving
                // non-serialized fields at their initial values.
                var clone = c is Transform ? go.transform : (Component)c.MemberwiseClone();
                clone.gameObject = go;
                clone.destroyed = false;
                map[c] = clone;
                if (c is Transform t)
                {
                    go.transform.localPosition = t.localPosition;
                    go.transform.localRotation = t.localRotation;
                    go.transform.localScale = t.localScale;
                    go.transform.sizeDelta = ((RectTransform)t).sizeDelta;
                    continue;
                }
                clone.OnClone();
                go.components.Add(clone);
            }
            foreach (var child in source.transform.children)
                CloneTree(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        static void Remap(Component c, Dictionary<object, object> map)
        {
            foreach (var f in Fields(c.GetType()))
            {
                object value = f.GetValue(c), mapped;
                if (value == null) continue;
                if (value is Object && map.TryGetValue(value, out mapped)) f.SetValue(c, mapped);
                else if (value is UnityEvent e) f.SetValue(c, e.Copy(map));
                else if (value is Array a)
                {
                    var copy = (Array)a.Clone();
                    for (int i = 0; i < copy.Length; i++)
                        if (copy.GetValue(i) is Object o && map.TryGetValue(o, out mapped)) copy.SetValue(mapped, i);
                    f.SetValue(c, copy);
                }
                else if (value is IList list && value.GetType().IsGenericType)
                {
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) copy.Add(item is Object && map.TryGetValue(item, out mapped) ? mapped : item);
                    f.SetValue(c, copy);
                }
            }
        }

        static FieldInfo[] Fields(Type type)
        {
            FieldInfo[] fields;
            if (fieldCache.TryGetValue(type, out fields)) return fields;
            var list = new List<FieldInfo>();
            for (var t = type; t != typeof(Component); t = t.BaseType)
                list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => !f.FieldType.IsValueType && f.FieldType != typeof(string)));
            return fieldCache[type] = list.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool dontDestroy, isAsset;
        public RectTransform transform;
        public GameObject gameObject { get { return this; } }
        public string tag = "Untagged";
        public int layer;
        public bool activeSelf { get; internal set; }

        public GameObject(string name) : this(name, true) { Register(); }

        internal GameObject(string name, bool registered)
        {
            this.name = name;
            activeSelf = true;
            isAsset = Engine.buildingAssets;
            if (isAsset) Engine.built.Add(this);
            transform = new RectTransform { gameObject = this };
            components.Add(transform);
        }

        internal void Register()
        {
            if (isAsset) return;
            Engine.objects.Add(this);
            foreach (var c in components) Engine.Add(c);
            foreach (var child in transform.children) child.gameObject.Register();
        }

        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        internal bool live { get { return !destroyed && !isAsset && activeInHierarchy; } }

        public void SetActive(bool value)
        {
            if (value == activeSelf) return;
            bool was = activeInHierarchy;
            activeSelf = value;
            if (was != activeInHierarchy) Propagate(!was);
        }

        // Sends Awake/OnEnable or OnDisable through the part of the tree whose activity changed.
        internal void Propagate(bool active)
        {
            if (isAsset || destroyed) return;
            foreach (var c in components.ToArray())
            {
                var b = c as Behaviour;
                if (b == null) continue;
                if (active)
                {
                    if (!b.awoken) { b.awoken = true; Engine.Send(b, "Awake"); }
                    if (b.enabled && !destroyed) Engine.Send(b, "OnEnable");
                }
                else
                {
                    if (b.enabled && b.awoken) Engine.Send(b, "OnDisable");
                    (b as MonoBehaviour)?.StopAllCoroutines();
                }
            }
            foreach (var child in transform.children.ToArray())
                if (child.gameObject.activeSelf) child.gameObject.Propagate(active);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            if (isAsset) return c;
            Engine.Add(c);
            var b = c as Behaviour;
            if (b != null && activeInHierarchy)
            {
                b.awoken = true;
                Engine.Send(b, "Awake");
                if (b.enabled) Engine.Send(b, "OnEnable");
            }
            return c;
        }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

        public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>().FirstOrDefault(); }

        public T[] GetComponentsInChildren<T>() { return Tree().SelectMany(g => g.components.OfType<T>()).ToArray(); }

        /// <summary>
        /// Inactive objects are searched too; Unity's GetComponentInParent without includeInactive
        /// skips components on inactive objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        internal IEnumerable<GameObject> Tree()
        {
            yield return this;
            foreach (var child in transform.children.ToArray())
                foreach (var g in child.gameObject.Tree()) yield return g;
        }

        public static GameObject Find(string path)
        {
            var parts = path.Split('/');
            foreach (var go in Engine.objects.ToArray())
            {
                if (go.name != parts[0] || !go.live) continue;
                var t = parts.Length > 1 ? go.transform.Find(string.Join("/", parts.Skip(1))) : go.transform;
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        public void SendMessageUpwards(string methodName, object value = null)
        {
            for (Transform t = transform; t != null; t = t.parent) t.gameObject.SendMessage(methodName, value);
        }

        public void SendMessage(string methodName, object value = null)
        {
            if (!live) return;
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour) Engine.Send(c, methodName, value);
        }

        public void BroadcastMessage(string methodName, object value = null)
        {
            foreach (var g in Tree()) g.SendMessage(methodName, value);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public RectTransform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }

        internal virtual void OnClone() { }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public void SendMessageUpwards(string methodName, object value = null) { gameObject.SendMessageUpwards(methodName, value); }
    }

    public class Behaviour : Component
    {
        internal bool awoken, started;
        bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (value == isEnabled) return;
                isEnabled = value;
                if (awoken && gameObject.live) Engine.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }

        internal override void OnClone() { awoken = started = false; }
    }

    public class Transform : Component
    {
        public List<Transform> children = new List<Transform>();
        Transform parentTransform;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get { return parentTransform; } }

        public Vector3 lossyScale { get { return parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale); } }

        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.TransformPoint(localPosition); }
            set { localPosition = parent == null ? value : parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parent == null ? localRotation : parent.rotation * localRotation; }
            set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var s = lossyScale;
            var local = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(local.x / s.x, local.y / s.y, local.z / s.z);
        }

        public void Rotate(float x, float y, float z) { localRotation = localRotation * Quaternion.Euler(x, y, z); }

        /// <summary>
        /// With worldPositionStays only position and rotation are kept and localScale is left as it
        /// was; Unity also changes localScale so that the world scale stays.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            bool was = gameObject.activeInHierarchy;
            Vector3 pos = position;
            Quaternion rot = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = p;
            p?.children.Add(this);
            if (worldPositionStays) { position = pos; rotation = rot; }
            if (was != gameObject.activeInHierarchy) gameObject.Propagate(!was);
        }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;

        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        /// <summary>
        /// The rect is always centred on the pivot with sizeDelta as its size, which Unity gives
        /// only when the pivot is at the centre and the anchors meet; a sizeDelta of (200, 100)
        /// yields x -100, y -50, width 200, height 100.
        /// </summary>
        public Rect rect { get { return new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y); } }
    }
}

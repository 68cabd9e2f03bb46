// Stand-in for the Unity engine: objects, game objects, components and transforms.
// Written for this project from what its scripts call; not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        int id = ++nextId;
        internal bool destroyed;

        public string name { get; set; }

        public int GetInstanceID() { return id; }

        internal virtual bool Alive { get { return !destroyed; } }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || !a.Alive, bNull = b is null || !b.Alive;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        /// <summary>
        /// Compares references only; Unity's Equals also counts a destroyed object as equal to
        /// null, as the == operator here does.
        /// </summary>
        public override bool Equals(object other) { return ReferenceEquals(this, other); }

        public override int GetHashCode() { return id; }

        /// <summary>
        /// Gives the bare name; Unity adds the type name in parentheses.
        /// </summary>
        public override string ToString() { return name; }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CloneTree(source, map);
            foreach (Object copy in map.Values)
            {
                if (copy is Component component)
                {
                    RemapFields(component, map);
                }
            }
            clone.transform.parentTransform = null;
            clone.transform.localPosition = position;
            clone.transform.rotation = rotation;
            clone.WakeUp();
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name) { tag = source.tag, layer = source.layer, activeSelf = source.activeSelf };
            map[source] = clone;
            clone.components.Clear();
            foreach (Component component in source.components)
            {
                var copy = (Component)component.MemberwiseClone();
                copy.id = ++nextId;
                copy.ResetEngineState();
                clone.components.Add(copy);
                map[component] = copy;
                if (copy is Transform transform)
                {
                    clone.transform = transform;
                }
            }
            foreach (Transform child in source.transform.children)
            {
                CloneTree(child.gameObject, map);
            }
            return clone;
        }

        static void RemapFields(Component component, Dictionary<Object, Object> map)
        {
            for (Type type = component.GetType(); type != typeof(Object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    field.SetValue(component, Remap(field.GetValue(component), map));
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object obj)
            {
                return map.TryGetValue(obj, out Object copy) ? copy : obj;
            }
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++)
                {
                    copy.SetValue(Remap(array.GetValue(i), map), i);
                }
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    copy.Add(Remap(item, map));
                }
                return copy;
            }
            return value;
        }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t) { Engine.destroys.Add((obj, Engine.now + t)); }

        /// <summary>
        /// Does nothing in this stub; Unity moves the object out of the scene so that it survives a
        /// scene load.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset;

        public GameObject(string name)
        {
            this.name = name;
            tag = "Untagged";
            activeSelf = true;
            transform = new Transform { go = this };
            components.Add(transform);
            Engine.objects.Add(this);
        }

        public Transform transform { get; internal set; }
        public string tag { get; set; }
        public int layer { get; set; }
        public bool activeSelf { get; internal set; }

        internal bool activeInHierarchy
        {
            get { return activeSelf && (transform.parentTransform == null || transform.parentTransform.gameObject.activeInHierarchy); }
        }

        internal bool InScene
        {
            get { return transform.parentTransform == null ? !isAsset : transform.parentTransform.gameObject.InScene; }
        }

        // Alive, in the scene and active: what gets messages, physics and finds.
        internal bool Live { get { return !destroyed && InScene && activeInHierarchy; } }

        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T), true);
            component.go = this;
            if (component is Transform replacement)
            {
                Transform old = transform;
                replacement.parentTransform = old.parentTransform;
                replacement.localPosition = old.localPosition;
                replacement.children.AddRange(old.children);
                old.parentTransform?.children.Remove(old);
                old.parentTransform?.children.Add(replacement);
                old.children.ForEach(child => child.parentTransform = replacement);
                components.Remove(old);
                transform = replacement;
            }
            components.Add(component);
            WakeUp();
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T found && !component.destroyed)
                {
                    return found;
                }
            }
            return default(T);
        }

        public void SetActive(bool value)
        {
            // Only activating sends anything, and then just Awake to behaviours not yet awoken;
            // Unity also sends OnEnable on activation and OnDisable on deactivation.
            activeSelf = value;
            if (value)
            {
                WakeUp();
            }
        }

        // Awake, once, on each behaviour of this hierarchy that is live now.
        internal void WakeUp()
        {
            if (!Live)
            {
                return;
            }
            foreach (Component component in components.ToArray())
            {
                if (component is MonoBehaviour behaviour && !behaviour.awoken)
                {
                    behaviour.awoken = true;
                    Engine.Send(behaviour, "Awake");
                }
            }
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.WakeUp();
            }
        }

        public static GameObject Find(string name)
        {
            // Matches the exact name only; Unity also takes a path with slashes through the
            // hierarchy.
            return Engine.objects.Find(o => o.Live && o.name == name);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // A tag that is not defined gives an empty array in this stub, unlike Unity, which
            // throws.
            return Engine.objects.FindAll(o => o.Live && o.tag == tag).ToArray();
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            // A tag that is not defined gives null here, unlike Unity, which throws.
            return Engine.objects.Find(o => o.Live && o.tag == tag);
        }
    }

    public class Component : Object
    {
        internal GameObject go;

        internal override bool Alive { get { return !destroyed && !go.destroyed; } }

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }
        public string tag { get { return go.tag; } }

        public T GetComponent<T>() { return go.GetComponent<T>(); }

        internal virtual void ResetEngineState() { }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain flag here; in Unity, changing it calls OnEnable or OnDisable.
        /// </summary>
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled { get { return enabled && go.Live && !destroyed; } }
    }

    public class Transform : Component
    {
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);
        public Transform parent { get { return parentTransform; } }

        // No rotation or scale is carried to children: a child sits at its parent's position plus its localPosition.
        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
            set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
        }

        public void SetParent(Transform newParent)
        {
            Vector3 world = position;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            position = world;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }
}

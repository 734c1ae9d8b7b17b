// Stand-in for the Unity engine, not Unity itself: the object model that src/ calls (live objects,
// GameObjects, components, transforms), written from those callers, with what a host needs to drive it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static readonly List<Object> live = new List<Object>();

        public Object()
        {
            live.Add(this);
        }

        public virtual string name { get; set; }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is Component component)
            {
                GameObject copy = Instantiate(component.gameObject);
                return (T)(Object)copy.components[component.gameObject.components.IndexOf(component)];
            }
            return (T)(Object)(original as GameObject).Copy(original.name + "(Clone)");
        }

        /// <summary>
        /// This removes the object at once and calls OnDestroy now, while Unity's Destroy waits
        /// until after the current Update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!live.Contains(obj))
            {
                return;
            }
            if (obj is GameObject gameObject)
            {
                foreach (Transform child in gameObject.transform.children.ToArray())
                {
                    Destroy(child.gameObject);
                }
                gameObject.transform.SetParent(null);
                foreach (Component component in gameObject.components.ToArray())
                {
                    Destroy(component);
                }
            }
            Call(obj, "OnDestroy");
            (obj as Component)?.gameObject.components.Remove((Component)obj);
            live.Remove(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            Destroy(obj);
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            Object[] found = live.Where(type.IsInstanceOfType).ToArray();
            Object[] typed = (Object[])Array.CreateInstance(type, found.Length);
            found.CopyTo(typed, 0);
            return typed;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            // Inactive objects are included here, while Unity's FindObjectsOfType skips them by
            // default.
            return live.OfType<T>().ToArray();
        }

        internal Object Clone()
        {
            Object copy = (Object)MemberwiseClone();
            live.Add(copy);
            copy.Cloned();
            return copy;
        }

        // A copy starts without the original's listeners and children
        internal virtual void Cloned()
        {
        }

        internal static void Call(object target, string methodName)
        {
            target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(target, null);
        }
    }

    public sealed class GameObject : Object
    {
        private bool active = true;
        internal List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            // Every object gets a RectTransform as components[0], which transform reads; Unity
            // gives a plain Transform to an object made this way.
            AddComponent<RectTransform>();
        }

        public Transform transform
        {
            get { return (Transform)components[0]; }
        }

        public bool activeSelf
        {
            get { return active; }
        }

        /// <summary>
        /// Only the flag changes: no OnEnable or OnDisable is sent, and unlike Unity, Find still
        /// sees a child of an inactive parent.
        /// </summary>
        public void SetActive(bool value)
        {
            active = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentsInChildren<T>().FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return components.OfType<T>().Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>())).ToArray();
        }

        public static GameObject Find(string name)
        {
            return FindObjectsOfType<GameObject>().FirstOrDefault(found => found.active && found.name == name);
        }

        // The host calls Start, Update and FixedUpdate on the behaviours through this
        public void SendMessage(string methodName)
        {
            // A behaviour without the method is passed over silently; Unity's SendMessage logs an
            // error when nothing receives the message.
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToArray())
            {
                Call(behaviour, methodName);
            }
        }

        internal GameObject Copy(string copyName)
        {
            GameObject copy = (GameObject)Clone();
            copy.name = copyName;
            foreach (Component component in components)
            {
                Component part = (Component)component.Clone();
                part.gameObject = copy;
                copy.components.Add(part);
            }
            foreach (Transform child in transform.children)
            {
                child.gameObject.Copy(child.name).transform.SetParent(copy.transform);
            }
            return copy;
        }

        internal override void Cloned()
        {
            components = new List<Component>();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            return new T();
        }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return Object.FindObjectsOfType<T>();
        }
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale;
        internal List<Transform> children = new List<Transform>();
        private Transform parent;

        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            // worldPositionStays is ignored and position is never adjusted, unlike Unity.
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
        }

        public Transform Find(string path)
        {
            Transform found = this;
            foreach (string childName in path.Split('/'))
            {
                found = found?.children.FirstOrDefault(child => child.name == childName);
            }
            return found;
        }

        internal override void Cloned()
        {
            children = new List<Transform>();
            parent = null;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    public class Canvas : Component
    {
    }
}

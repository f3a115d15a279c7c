/*
 * Stand-in for the engine's object model: objects, game objects with their components, and the
 * transform hierarchy. Instantiate copies a whole hierarchy field by field, as the engine does.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// Copies the hierarchy's objects and components, all fields but [NonSerialized] ones, each
        /// reference into it pointed at its copy; the copy wakes if active in the hierarchy.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent = null)
        {
            var copies = new Dictionary<Object, Object>();
            foreach (GameObject source in original.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject))
            {
                copies[source] = (Object)Activator.CreateInstance(typeof(GameObject), true);
                foreach (Component component in source.m_components)
                {
                    copies[component] = (Object)Activator.CreateInstance(component.GetType(), true);
                }
            }
            foreach (KeyValuePair<Object, Object> pair in copies)
            {
                for (Type type = pair.Key.GetType(); type != null; type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // Private fields are copied too unless marked [NonSerialized], unlike
                        // Unity, which copies only public or [SerializeField] fields of
                        // serializable types; any other reference, such as a dictionary or plain
                        // class instance, ends up shared with the original here.
                        if (!field.Attributes.HasFlag(FieldAttributes.NotSerialized)) field.SetValue(pair.Value, Map(field.GetValue(pair.Key), copies));
                    }
                }
            }
            var copy = (GameObject)copies[original];
            copy.name = original.name + "(Clone)";
            copy.transform.Detach();
            copy.transform.parent = parent;
            copy.Wake();
            return copy;
        }

        private static object Map(object value, Dictionary<Object, Object> copies)
        {
            if (value is Object obj) return copies.TryGetValue(obj, out Object copy) ? copy : obj;
            if (value is Array array)
            {
                var mapped = (Array)array.Clone();
                for (int i = 0; i < mapped.Length; i++) mapped.SetValue(Map(array.GetValue(i), copies), i);
                return mapped;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var mapped = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) mapped.Add(Map(item, copies));
                return mapped;
            }
            return value;
        }

        /// <summary>
        /// A destroyed object still compares unequal to null here, since this Object does not
        /// override ==, unlike Unity, where a destroyed object equals null.
        /// </summary>
        public static void DestroyImmediate(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                foreach (Transform child in gameObject.transform) DestroyImmediate(child.gameObject);
                gameObject.transform.parent = null;
                foreach (Component component in gameObject.m_components.ToArray()) DestroyImmediate(component);
            }
            else if (obj is Component component)
            {
                component.gameObject.m_components.Remove(component);
                (component as MonoBehaviour)?.Destroyed();
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // No scene is ever loaded here, so every object already outlives one.
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        private Transform m_transform;
        private bool m_active = true;

        private GameObject()
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            m_transform = AddComponent<Transform>();
        }

        public Transform transform => m_transform;
        public bool activeSelf => m_active;
        public bool activeInHierarchy => m_active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            m_active = value;
            Wake();
        }

        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return new T[0];
            return m_components.OfType<T>().Concat(transform.Cast<Transform>().SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.m_gameObject = this;
            m_components.Add(component);
            if (component is MonoBehaviour && activeInHierarchy) Wake();
            return component;
        }

        /// <summary>
        /// Runs Awake once on each behaviour that is now active in the hierarchy, here and below.
        /// </summary>
        internal void Wake()
        {
            if (!activeInHierarchy) return;
            foreach (MonoBehaviour behaviour in m_components.OfType<MonoBehaviour>().ToArray()) behaviour.Wake();
            foreach (Transform child in transform) child.gameObject.Wake();
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject.transform;

        public override string name
        {
            get => m_gameObject.name;
            set => m_gameObject.name = value;
        }

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
    }

    public sealed class Transform : Component, IEnumerable
    {
        private readonly List<Transform> m_children = new List<Transform>();
        private Transform m_parent;

        /// <summary>
        /// A plain stored value, unaffected by the parent, unlike Unity, where a child's world
        /// position follows its parent.
        /// </summary>
        public Vector3 position { get; set; }

        public Transform parent
        {
            get => m_parent;
            set
            {
                m_parent?.m_children.Remove(this);
                m_parent = value;
                m_parent?.m_children.Add(this);
            }
        }

        // A copied root still points at the original's parent, which never held it.
        internal void Detach() => m_parent = null;

        public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();
    }
}

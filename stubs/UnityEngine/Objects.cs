// Stand-in for Unity's object model (UnityEngine Object, GameObject, components, Transform, audio): a plain tree of objects, not the engine.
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
        public virtual string name { get; set; }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
            GameObject copy = source.CloneInto(parent, copies);

            foreach (KeyValuePair<Object, Object> pair in copies.Where(pair => pair.Key is Component))
            {
                CopySerializedFields(pair.Key, pair.Value, copies);
            }

            copy.name = source.name + "(Clone)";
            copy.WakeIfActive();
            return (T)copies[original];
        }

        private static void CopySerializedFields(Object source, Object target, Dictionary<Object, Object> copies)
        {
            for (Type type = source.GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || (!field.IsPublic && !field.IsDefined(typeof(SerializeField))))
                    {
                        continue;
                    }

                    object value = field.GetValue(source);
                    if (value is Object reference && copies.TryGetValue(reference, out Object copy))
                    {
                        value = copy;
                    }
                    else if (value is UnityEvent unityEvent)
                    {
                        // Copies every listener, including ones added with AddListener, whereas
                        // Unity's Instantiate keeps only persistent listeners set up in the
                        // Inspector.
                        value = unityEvent.Copy();
                    }

                    // Other reference values, such as lists, end up shared between original and
                    // clone, whereas Unity's Instantiate gives the clone its own copy of
                    // serialized data.
                    field.SetValue(target, value);
                }
            }
        }
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject(string name, params Type[] componentTypes)
        {
            this.name = name;
            Type transformType = componentTypes.FirstOrDefault(typeof(Transform).IsAssignableFrom) ?? typeof(Transform);
            transform = (Transform)Attach(transformType);
            foreach (Type type in componentTypes.Where(type => type != transformType))
            {
                AddComponent(type);
            }

            Host.Register(this);
        }

        public Transform transform { get; }

        public bool activeSelf => active;

        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal IEnumerable<Component> Components => components;

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            Component component = Attach(type);
            if (activeInHierarchy)
            {
                component.Wake();
            }

            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public void SetActive(bool value)
        {
            active = value;
            // Activation sends only Awake, and only the first time. OnEnable and OnDisable, which
            // Unity sends on every activation change, are never called here.
            WakeIfActive();
        }

        internal T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }

            found.AddRange(components.OfType<T>());
            foreach (Transform child in transform.Children)
            {
                child.gameObject.Collect(found, includeInactive);
            }
        }

        internal void WakeIfActive()
        {
            if (!activeInHierarchy)
            {
                return;
            }

            foreach (Component component in components.ToArray())
            {
                component.Wake();
            }

            foreach (Transform child in transform.Children.ToArray())
            {
                child.gameObject.WakeIfActive();
            }
        }

        internal GameObject CloneInto(Transform parent, Dictionary<Object, Object> copies)
        {
            GameObject copy = new GameObject(name, transform.GetType());
            copy.active = active;
            copies[this] = copy;
            copies[transform] = copy.transform;
            foreach (Component component in components.Where(component => component != transform))
            {
                copies[component] = copy.Attach(component.GetType());
            }

            copy.transform.SetParent(parent);
            foreach (Transform child in transform.Children.ToArray())
            {
                child.gameObject.CloneInto(copy.transform, copies);
            }

            return copy;
        }

        private Component Attach(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.Bind(this);
            components.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();

        public GameObject gameObject { get; private set; }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        internal bool IsAwake { get; private set; }

        internal bool IsStarted { get; set; }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform current = transform; current != null; current = current.parent)
            {
                T found = current.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }

            return default;
        }

        internal void Bind(GameObject owner)
        {
            gameObject = owner;
        }

        internal void Wake()
        {
            if (IsAwake)
            {
                return;
            }

            IsAwake = true;
            SendMessage("Awake");
        }

        internal void SendMessage(string message)
        {
            Type type = GetType();
            if (!Messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type current = type; method == null && current != typeof(Component); current = current.BaseType)
                {
                    method = current.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                }

                Messages[(type, message)] = method;
            }

            method?.Invoke(this, null);
        }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Returns nothing, and the routine is not tied to this object. It keeps running after the
        /// object is deactivated, unlike Unity, which stops it then.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Host.StartRoutine(routine);
        }
    }

    public class Transform : Component
    {
        [SerializeField] private Vector3 scale = Vector3.one;
        private readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Vector3 localScale
        {
            get => scale;
            set => scale = value;
        }

        public Transform parent => parentTransform;

        public int childCount => children.Count;

        internal IEnumerable<Transform> Children => children;

        public Transform GetChild(int index)
        {
            return children[index];
        }

        /// <summary>
        /// Leaves localScale as it is, whereas Unity's SetParent(parent) keeps world position,
        /// rotation and scale by adjusting the local values.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        [SerializeField] private Vector2 position;
        [SerializeField] private Vector2 size;

        public Vector2 anchoredPosition
        {
            get => position;
            set => position = value;
        }

        public Vector2 sizeDelta
        {
            get => size;
            set => size = value;
        }

        /// <summary>
        /// The size comes straight from sizeDelta and the rect is centred. This matches Unity only
        /// when the anchors coincide and the pivot is centred.
        /// </summary>
        public Rect rect => new Rect(-size.x / 2f, -size.y / 2f, size.x, size.y);
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip)
        {
            // Prints the clip name instead of playing the sound.
            Console.WriteLine("♪ " + clip.name);
        }
    }
}

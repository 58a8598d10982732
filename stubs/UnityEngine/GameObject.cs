// A stand-in for the Unity engine: game objects, components and their hierarchy, written from the
// calls that src/ and example/ make. Nothing is drawn.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class GameObject
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public string name;
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            all.Add(this);
            // Every object gets a RectTransform here; in Unity a new GameObject gets a plain
            // Transform.
            transform = AddComponent<RectTransform>();
        }

        public void SetActive(bool value)
        {
            // Only the flag changes; Unity also calls OnEnable or OnDisable on the object's
            // behaviours.
            activeSelf = value;
        }

        internal bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            (component as MonoBehaviour)?.Call("Awake");
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        // "A/B" finds an active object named B whose parent is named A; a plain name, any active object of that name.
        public static GameObject Find(string path)
        {
            string[] names = path.Split('/');
            return all.FirstOrDefault(o => o.activeInHierarchy && o.Named(names, names.Length - 1));
        }

        bool Named(string[] names, int i)
        {
            return name == names[i] && (i == 0 || (transform.parent != null && transform.parent.gameObject.Named(names, i - 1)));
        }
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public override string ToString()
        {
            return gameObject.name + " (" + GetType().Name + ")";
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        internal void Call(string method)
        {
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null)?.Invoke(this, null);
        }

        public static void print(object message)
        {
            System.Console.WriteLine(message);
        }

        /// <summary>
        /// Returns nothing, where Unity returns the Coroutine it started.
        /// </summary>
        public void StartCoroutine(string methodName)
        {
            StartCoroutine((IEnumerator)GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(this, null));
        }

        public void StartCoroutine(IEnumerator routine)
        {
            Application.Resume(new Coroutine { routine = routine });
        }
    }

    public class Transform : Component
    {
        readonly List<Transform> children = new List<Transform>();
        Transform _parent;
        public Quaternion rotation;

        public Transform parent
        {
            get { return _parent; }
            set
            {
                _parent?.children.Remove(this);
                _parent = value;
                _parent?.children.Add(this);
            }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public Transform FindChild(string name)
        {
            return children.FirstOrDefault(c => c.gameObject.name == name);
        }

        public T[] GetComponentsInChildren<T>()
        {
            if (!gameObject.activeInHierarchy) return new T[0];
            return gameObject.components.OfType<T>().Concat(children.SelectMany(c => c.GetComponentsInChildren<T>())).ToArray();
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
        public Rect rect;
    }
}

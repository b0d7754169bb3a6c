// Stand-in for the Unity engine: its objects, components and transforms, only as the scripts in src/ and the host example call them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = new GameObject(original.name + "(Clone)");
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            foreach (Component component in original.components)
            {
                // Each copy gets a fresh component of the same type with default field values.
                // Unity instead copies the original's serialized field values.
                copy.AddComponent(component.GetType());
            }
            return copy;
        }

        public static void Destroy(Object obj)
        {
            // This stub only sets the flag. A destroyed GameObject stays in the scene list and its
            // components keep running, unlike Unity, which removes the object along with its
            // components.
            obj.destroyed = true;
        }
    }

    public class GameObject : Object
    {
        public static readonly List<GameObject> scene = new List<GameObject>();

        internal readonly List<Component> components = new List<Component>();
        private readonly bool prefab;
        public string name;
        public Transform transform = new Transform();

        public GameObject(string name, bool prefab = false)
        {
            this.name = name;
            this.prefab = prefab;
            if (!prefab)
            {
                scene.Add(this);
            }
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        internal Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            if (!prefab)
            {
                component.Call("Awake");
            }
            return component;
        }
    }

    public class Component : Object
    {
        internal GameObject gameObject;
        internal bool started;

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        internal void Call(string method)
        {
            if (destroyed)
            {
                return;
            }
            try
            {
                GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(e.InnerException);
            }
        }
    }

    public class MonoBehaviour : Component
    {
        public void StartCoroutine(IEnumerator routine)
        {
            PlayerLoop.StartCoroutine(this, routine);
        }
    }

    public class Camera : Component
    {
        public static Camera main
        {
            get { return GameObject.scene.Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null); }
        }
    }

    public class Transform
    {
        private Transform parentTransform;
        private Vector3 localPosition;
        public Quaternion rotation;

        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
            set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
        }

        public Transform parent
        {
            set
            {
                Vector3 world = position;
                parentTransform = value;
                position = world;
            }
        }
    }
}

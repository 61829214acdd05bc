// Stand-in for the Unity engine: game objects, their components and the per-frame messages.
// Nothing has a parent, so local values equal world values.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class GameObject
    {
        readonly List<Component> components = new List<Component>();

        public GameObject()
        {
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        public GameObject gameObject => this;

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault();
        }
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine to its end, waiting for each AsyncOperation it yields.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            while (routine.MoveNext())
            {
                (routine.Current as AsyncOperation)?.Wait();
            }
        }

        /// <summary>Calls the named method whatever its access, as the engine calls Start, Update and OnApplicationFocus.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            var method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            method.Invoke(this, method.GetParameters().Length == 0 ? null : new[] { value });
        }
    }

    public class AsyncOperation
    {
        internal System.Threading.Tasks.Task task;

        internal void Wait()
        {
            task.Wait();
        }
    }

    public class Transform : Component
    {
        public Vector3 position { get; set; }

        public Quaternion rotation { get; set; }

        public Quaternion localRotation
        {
            get => rotation;
            set => rotation = value;
        }

        public Vector3 localEulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value.x, value.y, value.z);
        }

        public Vector3 localScale { get; set; } = Vector3.one;
    }

    public class Renderer : Component
    {
        public Bounds bounds { get; set; }
    }

    public class Camera : Behaviour
    {
        public Color backgroundColor { get; set; }
    }

    /// <summary>Keeps the shader properties that the scripts set, so that a host can read them back.</summary>
    public class Material
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public void SetInt(string name, int value) => properties[name] = value;

        public void SetFloat(string name, float value) => properties[name] = value;

        public void SetColor(string name, Color value) => properties[name] = value;

        public int GetInt(string name) => properties.TryGetValue(name, out var value) ? (int)value : 0;

        public float GetFloat(string name) => properties.TryGetValue(name, out var value) ? (float)value : 0;

        public Color GetColor(string name) => properties.TryGetValue(name, out var value) ? (Color)value : default;
    }
}

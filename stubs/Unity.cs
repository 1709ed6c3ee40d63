// Stand-in for the Unity engine (UnityEngine): objects, components and the transform tree, only
// as far as DevFX and its example use them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        public static implicit operator bool(Object obj)
        {
            return obj is not null;
        }

        public static void Destroy(Object obj)
        {
            // Only OnDestroy runs, and at once; Unity destroys the object after the current
            // frame's update and calls OnDestroy then.
            Call(obj, "OnDestroy");
        }

        // The engine calls its messages by name, whatever their access.
        protected static void Call(object target, string message)
        {
            target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, null);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public override string name => gameObject.name;
    }

    public class MonoBehaviour : Component
    {
    }

    public class GameObject : Object
    {
        public readonly Transform transform;

        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            Call(component, "Awake");
            // Start runs here at once; Unity calls it later, before the component's first frame
            // update.
            Call(component, "Start");
            return component;
        }

        public void SetActiveRecursively(bool state)
        {
            activeSelf = state;
            foreach (Transform child in transform)
            {
                child.gameObject.SetActiveRecursively(state);
            }
        }
    }

    public class Transform : Component, IEnumerable
    {
        private readonly List<Transform> m_children = new List<Transform>();
        private Transform m_parent;

        public Transform parent
        {
            get => m_parent;
            set
            {
                m_parent?.m_children.Remove(this);
                m_parent = value;
                value?.m_children.Add(this);
            }
        }

        public int childCount => m_children.Count;

        public Transform root => m_parent == null ? this : m_parent.root;

        public IEnumerator GetEnumerator()
        {
            return m_children.GetEnumerator();
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }
}

/*
 * Stand-in for the Unity engine (plain, not a rebuilt engine): GameObject, which holds its
 * components (a Transform first), its active flag and the component look-ups.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class GameObject : Object
    {
        public readonly List<Component> components = new List<Component>();
        public bool activeSelf = true;
        public bool dontDestroyOnLoad;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            StandInEngine.gameObjects.Add(this);
        }

        public Transform transform { get; }

        public GameObject gameObject => this;

        public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        // Awake runs at once when the object is active in the hierarchy, else at the first Step where it is.
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour b)
            {
                StandInEngine.behaviours.Add(b);
                if (activeInHierarchy) StandInEngine.RunAwake(b);
            }
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T found) return found;
            }
            return default;
        }

        public Component GetComponent(Type type) => components.Find(type.IsInstanceOfType);

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren(typeof(T)).Cast<T>().ToArray();

        // Self first, then descendants depth-first; inactive descendants are skipped, the root never.
        public Component[] GetComponentsInChildren(Type type)
        {
            var found = new List<Component>();
            Collect(type, found, true);
            return found.ToArray();
        }

        public void Collect(Type type, List<Component> found, bool isRoot)
        {
            if (!isRoot && !activeSelf) return;
            found.AddRange(components.Where(type.IsInstanceOfType));
            foreach (Transform child in transform.children) child.gameObject.Collect(type, found, false);
        }
    }
}

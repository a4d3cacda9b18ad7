// Stand-in for Unity's GameObject (UnityEngine): components, activation (Awake on first activation), lookups by name and tag.
using System;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeRaw = true;
        internal SceneData sceneData;   // meaningful on root objects
        readonly RectTransform rect;

        public GameObject(string name)
        {
            this.name = name;
            rect = new RectTransform { goRef = this };
            components.Add(rect);
            World.roots.Add(this);
            sceneData = SceneLoader.Current;
        }

        public Transform transform => rect;
        public GameObject gameObject => this;
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => activeRaw;
        public bool activeInHierarchy => !destroyed && activeRaw && (rect.parentT == null || rect.parentT.goRef.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeRaw == value) return;
            activeRaw = value;
            // Deactivating only clears the flag: no OnDisable is sent here, unlike Unity.
            if (value) World.AwakeTree(this);
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T t) return t;
            return default;
        }
        public Component GetComponent(Type type) => components.Find(type.IsInstanceOfType);
        public Component GetComponent(string type) => components.Find(c => c.GetType().Name == type);

        // Self first, then children depth-first; only objects active in hierarchy.
        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy) return default;
            T found = GetComponent<T>();
            if (found != null) return found;
            foreach (var child in rect.children)
            {
                found = child.goRef.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            Component c = Attach(type);
            if (c is MonoBehaviour mb && !World.Building && activeInHierarchy) World.Awake(mb);
            return c;
        }

        // A new component made by its constructor (AddComponent, Instantiate's copy); no Awake.
        internal Component Attach(Type type)
        {
            Component.pendingOwner = this;
            Component c;
            try { c = (Component)Activator.CreateInstance(type, true); }
            finally { Component.pendingOwner = null; }
            c.goRef = this;
            components.Add(c);
            return c;
        }

        // An active object of the loaded scenes (DontDestroyOnLoad ones too) by name.
        public static GameObject Find(string name)
        {
            // The name is compared whole, so a path such as "Parent/Child" finds nothing here,
            // while Unity walks it through the hierarchy.
            foreach (var go in Hooks.ActiveObjects()) if (go.name == name) return go;
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var list = new List<GameObject>();
            // A tag that was never defined gives an empty array here, while Unity throws; the tag
            // setter likewise accepts any string.
            foreach (var go in Hooks.ActiveObjects()) if (go.tag == tag) list.Add(go);
            return list.ToArray();
        }
    }
}

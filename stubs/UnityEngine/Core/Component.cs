// Stand-in for Unity's Component and Behaviour (UnityEngine): a part attached to one GameObject.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal static GameObject pendingOwner;   // set while AddComponent/Instantiate construct a component
        internal GameObject goRef;

        public Component() { goRef = pendingOwner; }

        public GameObject gameObject => goRef;
        public Transform transform => goRef?.transform;
        public string tag { get => goRef.tag; set => goRef.tag = value; }

        public T GetComponent<T>() => goRef.GetComponent<T>();
        public Component GetComponent(Type type) => goRef.GetComponent(type);
        public Component GetComponent(string type) => goRef.GetComponent(type);
        public T GetComponentInChildren<T>() => goRef.GetComponentInChildren<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && goRef != null && goRef.activeInHierarchy;
    }
}

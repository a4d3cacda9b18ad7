// Stand-in for Unity's Component and Behaviour (UnityEngine): a part attached to one GameObject.

namespace UnityEngine
{
    public class Component : Object
    {
        internal static GameObject pendingOwner;   // set while AddComponent/Instantiate construct a component
        internal GameObject goRef;

        public Component() { goRef = pendingOwner; }

        public GameObject gameObject => goRef;
        public Transform transform => goRef?.transform;

        public T GetComponent<T>() => goRef.GetComponent<T>();
        public Component GetComponent(string type) => goRef.GetComponent(type);
        public T GetComponentInChildren<T>() => goRef.GetComponentInChildren<T>();
    }

    public class Behaviour : Component { }
}

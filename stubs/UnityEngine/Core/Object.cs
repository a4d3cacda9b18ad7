// Stand-in for Unity's Object (UnityEngine): fake-null after Destroy, Destroy/Instantiate/DontDestroyOnLoad/FindObjectOfType.
using System;
using System.Runtime.CompilerServices;
using UnityStandIn;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName = "";

        public string name
        {
            get => this is Component c && c.goRef != null ? c.goRef.name : objectName;
            set { if (this is Component c && c.goRef != null) c.goRef.name = value; else objectName = value; }
        }

        // A destroyed object compares equal to null and converts to false, like Unity's.
        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
        public override string ToString() => destroyed ? "null" : name + " (" + GetType().FullName + ")";

        // At the end of the frame, or after t seconds of game time.
        public static void Destroy(Object obj, float t = 0) => World.Destroy(obj, t);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? ((Component)target).gameObject;
            go.transform.root.gameObject.sceneData = SceneLoader.dontDestroy;
        }

        public static Object Instantiate(Object original) => Cloner.Instantiate(original);
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original);

        // The first component of that type on an active object, in hierarchy order.
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type)
        {
            foreach (var go in Hooks.ActiveObjects())
                foreach (var c in go.components)
                    if (type.IsInstanceOfType(c)) return c;
            return null;
        }
    }
}

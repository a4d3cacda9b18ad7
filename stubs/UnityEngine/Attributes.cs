// Stand-in for Unity's inspector attributes (UnityEngine): Header, HideInInspector, SerializeField (read by Instantiate's field copy).
using System;

namespace UnityEngine
{
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class HideInInspector : Attribute { }

    public class SerializeField : Attribute { }
}

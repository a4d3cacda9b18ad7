// Stand-in for Unity's script messages (no public counterpart): Awake, Start, Update... found by reflection, public or private.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace UnityStandIn
{
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // Calls the message if the script defines it; an exception is printed and swallowed, as Unity logs it.
        internal static void Send(MonoBehaviour mb, string message, params object[] args)
        {
            MethodInfo m = Find(mb.GetType(), message);
            if (m == null) return;
            try { m.Invoke(mb, args.Length == 0 ? null : args); }
            catch (Exception e) { Hooks.LogException(e); }
        }

        static MethodInfo Find(Type type, string message)
        {
            if (cache.TryGetValue((type, message), out var found)) return found;
            Type[] sig = message == "OnApplicationPause" ? new[] { typeof(bool) } : Type.EmptyTypes;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                found = t.GetMethod(message, Flags, null, sig, null);
            return cache[(type, message)] = found;
        }
    }
}

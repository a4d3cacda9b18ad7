// Stand-in for Unity's Android bridge (UnityEngine): AndroidJavaObject/AndroidJavaClass act as a device that knows intents and startActivity.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityStandIn;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        /// <summary>One line per startActivity, as printed ("startActivity: action=… type=… extras={k=v, …}"); cleared on reset.</summary>
        public static readonly List<string> StartedActivities = new List<string>();

        static AndroidJavaObject() { Hooks.OnReset += () => StartedActivities.Clear(); }

        public readonly string className;
        string action, type;
        readonly List<KeyValuePair<string, object>> extras = new List<KeyValuePair<string, object>>();
        AndroidJavaObject chosen;   // the intent a chooser wraps

        public AndroidJavaObject(string className, params object[] args) { this.className = className; }

        public void Call(string methodName, params object[] args) { Invoke(methodName, args); }
        public T Call<T>(string methodName, params object[] args) { return (T)Invoke(methodName, args); }
        public void CallStatic(string methodName, params object[] args) { Invoke(methodName, args); }
        public T CallStatic<T>(string methodName, params object[] args) { return (T)Invoke(methodName, args); }

        public T GetStatic<T>(string fieldName)
        {
            object v = null;
            if (className == "android.content.Intent")
            {
                switch (fieldName)
                {
                    case "ACTION_SEND": v = "android.intent.action.SEND"; break;
                    case "EXTRA_TEXT": v = "android.intent.extra.TEXT"; break;
                    case "EXTRA_SUBJECT": v = "android.intent.extra.SUBJECT"; break;
                }
            }
            else if (className == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity")
                v = new AndroidJavaObject("android.app.Activity");
            return v == null ? default(T) : (T)v;
        }

        object Invoke(string method, object[] args)
        {
            switch (method)
            {
                case "setAction": action = (string)args[0]; return this;
                case "setType": type = (string)args[0]; return this;
                case "putExtra":
                    extras.RemoveAll(e => e.Key == (string)args[0]);
                    extras.Add(new KeyValuePair<string, object>((string)args[0], args[1]));
                    return this;
                case "createChooser":
                    return new AndroidJavaObject("android.content.Intent") { chosen = (AndroidJavaObject)args[0], action = "android.intent.action.CHOOSER" };
                case "startActivity":
                    AndroidJavaObject intent = (AndroidJavaObject)args[0];
                    intent = intent.chosen ?? intent;
                    string line = "startActivity: action=" + intent.action + " type=" + intent.type + " extras={"
                        + string.Join(", ", intent.extras.Select(e => e.Key + "=" + e.Value)).Replace("\n", "\\n") + "}";
                    StartedActivities.Add(line);
                    Console.Out.WriteLine(line);
                    return null;
            }
            return null;
        }

        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}

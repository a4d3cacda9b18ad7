// Stand-in for Unity's Android bridge (UnityEngine): AndroidJavaObject/AndroidJavaClass act as a device that knows intents and startActivity.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityStandIn;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        /// <summary>One line per startActivity, as printed ("startActivity: action=… type=… extras={k=v, …}"); cleared on reset.</summary>
        public static readonly List<string> StartedActivities = new List<string>();

        static AndroidJavaObject() { Hooks.OnReset += () => StartedActivities.Clear(); }

        string action, type;
        readonly Dictionary<string, object> extras = new Dictionary<string, object>();
        AndroidJavaObject chosen;   // the intent a chooser wraps

        public AndroidJavaObject(string className, params object[] args) { }

        public void Call(string methodName, params object[] args) { Invoke(methodName, args); }
        public T Call<T>(string methodName, params object[] args) { return (T)Invoke(methodName, args); }
        public T CallStatic<T>(string methodName, params object[] args) { return (T)Invoke(methodName, args); }

        // Intent's constants and UnityPlayer's currentActivity.
        public T GetStatic<T>(string fieldName)
        {
            switch (fieldName)
            {
                case "ACTION_SEND": return (T)(object)"android.intent.action.SEND";
                case "EXTRA_TEXT": return (T)(object)"android.intent.extra.TEXT";
                case "EXTRA_SUBJECT": return (T)(object)"android.intent.extra.SUBJECT";
                // Any other field name gives a new object for the current activity. Unity, unlike
                // this, reads the named static field.
                default: return (T)(object)new AndroidJavaObject("android.app.Activity");
            }
        }

        /// <summary>
        /// Only these intent calls are acted on; any other method name does nothing and returns
        /// null. Unity, unlike this, calls the Java method.
        /// </summary>
        object Invoke(string method, object[] args)
        {
            switch (method)
            {
                case "setAction": action = (string)args[0]; return this;
                case "setType": type = (string)args[0]; return this;
                case "putExtra": extras[(string)args[0]] = args[1]; return this;
                case "createChooser":
                    return new AndroidJavaObject("android.content.Intent") { chosen = (AndroidJavaObject)args[0], action = "android.intent.action.CHOOSER" };
                case "startActivity":
                    AndroidJavaObject intent = (AndroidJavaObject)args[0];
                    intent = intent.chosen ?? intent;
                    string line = "startActivity: action=" + intent.action + " type=" + intent.type + " extras={"
                        + string.Join(", ", intent.extras.Select(e => e.Key + "=" + e.Value)).Replace("\n", "\\n") + "}";
                    StartedActivities.Add(line);
                    Console.Out.WriteLine(line);
                    break;
            }
            return null;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}

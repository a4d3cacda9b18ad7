// Stand-in for Unity's Animator (UnityEngine): no state machine or clips; it keeps the parameters the scripts set.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly HashSet<string> triggers = new HashSet<string>();

        /// <summary>The parameters set so far, for the host's dump: bools and ints with their values, set triggers as "trigger".</summary>
        public IEnumerable<KeyValuePair<string, object>> Parameters
        {
            get { return values.Concat(triggers.Select(t => new KeyValuePair<string, object>(t, "trigger"))); }
        }

        public void SetTrigger(string name) { triggers.Add(name); }
        public void ResetTrigger(string name) { triggers.Remove(name); }

        public void SetBool(string name, bool value) { values[name] = value; }
        public bool GetBool(string name) { return Get(name, false); }

        public void SetInteger(string name, int value) { values[name] = value; }
        public int GetInteger(string name) { return Get(name, 0); }

        T Get<T>(string name, T fallback)
        {
            object v;
            return values.TryGetValue(name, out v) && v is T ? (T)v : fallback;
        }
    }
}

// Stand-in helper for the Unity player's settings (no Unity counterpart): named values from environment variables.
using System;

namespace UnityStandIn
{
    public static class Settings
    {
        // The environment variable `name`, else fallback.
        public static string Get(string name, string fallback)
        {
            string v = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(v) ? fallback : v;
        }
    }
}

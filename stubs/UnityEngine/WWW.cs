// Stand-in for Unity's WWW (UnityEngine): the request is answered on the next frame by the in-process server stand-in (Backend.Server).
using System;
using System.Collections.Generic;
using System.Text;
using UnityStandIn;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        public bool isDone { get; private set; }
        public string error { get; private set; }
        public byte[] bytes { get; private set; } = new byte[0];
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        public override bool keepWaiting { get { return !isDone; } }

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            Hooks.NextFrame(() => Answer(url, postData));
        }

        void Answer(string url, byte[] postData)
        {
            byte[] body;
            string err;
            if (!Hooks.Online)
                error = "Cannot connect to destination host";
            else if (!Backend.Server.TryHandle(url, postData, out body, out err))
                error = "Cannot resolve destination host";
            else
            {
                bytes = body;
                error = err;
            }
            isDone = true;
        }

        // Sizes the texture from the downloaded image (PNG or JPEG header); other data leaves it as it is.
        public void LoadImageIntoTexture(Texture2D texture)
        {
            texture.LoadImage(bytes);
        }

        public void Dispose() { }

        public static string EscapeURL(string s)
        {
            return Uri.EscapeDataString(s).Replace("%20", "+");
        }
    }
}

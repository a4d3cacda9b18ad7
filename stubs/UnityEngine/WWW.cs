// Stand-in for Unity's WWW (UnityEngine): the request is answered on the next frame by the in-process server stand-in (Backend.Server).
using System;
using System.Collections.Generic;
using System.Text;
using UnityStandIn;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        public string url { get; private set; }
        public bool isDone { get; private set; }
        public string error { get; private set; }
        public byte[] bytes { get; private set; }
        public string text { get { return bytes == null ? "" : Encoding.UTF8.GetString(bytes); } }
        public override bool keepWaiting { get { return !isDone; } }

        bool disposed;

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, byte[] postData) : this(url, postData, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            bytes = new byte[0];
            Hooks.NextFrame(() => Answer(postData));
        }

        void Answer(byte[] postData)
        {
            if (disposed) return;
            byte[] body;
            string err;
            if (!Hooks.Online)
                error = "Cannot connect to destination host";
            else if (!Backend.Server.TryHandle(url, postData, out body, out err))
                error = "Cannot resolve destination host";
            else
            {
                bytes = body ?? new byte[0];
                error = err;
            }
            isDone = true;
        }

        // Sizes the texture from the downloaded image (PNG or JPEG header); other data leaves it as it is.
        public void LoadImageIntoTexture(Texture2D texture)
        {
            texture.LoadImage(bytes);
        }

        // Aborts a request not yet answered: it ends at once with an error.
        public void Dispose()
        {
            if (isDone) return;
            disposed = isDone = true;
            error = "Request aborted";
        }

        public static string EscapeURL(string s)
        {
            return Uri.EscapeDataString(s).Replace("%20", "+");
        }
    }
}

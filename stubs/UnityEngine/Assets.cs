// Stand-in for Unity's asset types (UnityEngine): Sprite, Texture2D (size only, no pixels), TextureFormat, AudioClip, TextAsset.
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3 }

    public class Texture2D : Object
    {
        public int width { get; private set; }
        public int height { get; private set; }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
        }

        // Reads the size from a PNG or JPEG header; other data leaves the texture as it is.
        internal void LoadImage(byte[] data)
        {
            int w, h;
            if (!ReadImageSize(data, out w, out h))
                return;
            width = w;
            height = h;
        }

        static bool ReadImageSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                w = Big(d, 16, 4);
                h = Big(d, 20, 4);
                return true;
            }
            if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return false;
            // JPEG: walk the segments up to a start-of-frame marker (C0..CF except C4, C8, CC).
            for (int i = 2; i + 9 < d.Length;)
            {
                if (d[i] != 0xFF) return false;
                int marker = d[i + 1];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    h = Big(d, i + 5, 2);
                    w = Big(d, i + 7, 2);
                    return true;
                }
                i += 2 + Big(d, i + 2, 2);
            }
            return false;
        }

        static int Big(byte[] d, int at, int n)
        {
            int v = 0;
            for (int k = 0; k < n; k++) v = (v << 8) | d[at + k];
            return v;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect };
        }

        /// <summary>An empty sprite with no texture (the host's blank art), named after what it shows.</summary>
        public static Sprite Blank(string name)
        {
            return new Sprite { name = name };
        }
    }

    public class AudioClip : Object { }

    public class TextAsset : Object
    {
        readonly byte[] bytes;
        public string text { get { return Encoding.UTF8.GetString(bytes); } }

        internal TextAsset(byte[] bytes) { this.bytes = bytes; }
    }
}

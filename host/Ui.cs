// Small builders the scene code shares: objects with components, child trees from short specs, windows, prefabs, blank sprites, button wiring.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    public static class Ui
    {
        static GameObject prefabs;

        /// <summary>A root object of the scene being built (the stand-in runs every Awake after the builder,
        /// as Unity does after loading a scene, so fields set here are seen by Awake).</summary>
        public static GameObject Root(string name, params Type[] components)
        {
            var go = new GameObject(name);
            Add(go, components);
            return go;
        }

        /// <summary>The scene's prefab holder: an inactive root whose children are the originals the scripts
        /// Instantiate (clones come out active, the originals never wake); a new one per scene.</summary>
        public static Transform Prefabs
        {
            get
            {
                if (prefabs == null)
                {
                    prefabs = new GameObject("prefabs");
                    prefabs.SetActive(false);
                }
                return prefabs.transform;
            }
        }

        /// <summary>A child object at the parent's origin with scale 1 and the given components.</summary>
        public static GameObject Make(string name, Transform parent, params Type[] components)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent);
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            Add(go, components);
            return go;
        }

        public static void Add(GameObject go, params Type[] components)
        {
            foreach (Type t in components)
                if (go.GetComponent(t) == null)
                    go.AddComponent(t);
        }

        static readonly Dictionary<string, Type> kinds = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
        {
            { "Text", typeof(Text) }, { "Tmp", typeof(TextMeshProUGUI) }, { "Image", typeof(Image) },
            { "Button", typeof(Button) }, { "Toggle", typeof(Toggle) }, { "Slider", typeof(Slider) },
            { "Animator", typeof(Animator) },
        };

        /// <summary>Makes (or reuses) the child at "a/b/c" and gives the last one the kinds after ':'
        /// (comma separated: Text, Tmp, Image, Button, Toggle, Slider, Animator; "off" makes it inactive).
        /// A Button also gets an Image, as a UI button has one.</summary>
        public static GameObject Child(Transform parent, string spec)
        {
            string path = spec, kindList = "";
            int colon = spec.IndexOf(':');
            if (colon >= 0)
            {
                path = spec.Substring(0, colon);
                kindList = spec.Substring(colon + 1);
            }
            Transform t = parent;
            foreach (string part in path.Split('/'))
            {
                Transform next = t.FindChild(part);
                t = next != null ? next : Make(part, t).transform;
            }
            bool off = false;
            foreach (string k in kindList.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string kind = k.Trim();
                if (kind.Equals("off", StringComparison.OrdinalIgnoreCase)) { off = true; continue; }
                if (kind.Equals("Button", StringComparison.OrdinalIgnoreCase)) Add(t.gameObject, typeof(Image));
                Add(t.gameObject, kinds[kind]);
            }
            if (off)
                t.gameObject.SetActive(false);
            return t.gameObject;
        }

        public static void Children(Transform parent, params string[] specs)
        {
            foreach (string spec in specs)
                Child(parent, spec);
        }

        /// <summary>A window: inactive, with an Animator (WindowManager animates it and calls the end
        /// callbacks only for animated windows), holding the children the callbacks read.</summary>
        public static GameObject Window(string name, Transform parent, params string[] children)
        {
            GameObject w = Make(name, parent, typeof(Animator));
            Size(w, 900, 1200);
            Children(w.transform, children);
            w.SetActive(false);
            return w;
        }

        /// <summary>The object at a "a/b/c" path under root (null when missing).</summary>
        public static GameObject Go(Transform root, string path)
        {
            Transform t = root.Find(path);
            return t != null ? t.gameObject : null;
        }

        public static T Get<T>(Transform root, string path) where T : Component
        {
            Transform t = root.Find(path);
            return t != null ? t.GetComponent<T>() : null;
        }

        public static void OnClick(GameObject go, UnityAction action)
        {
            go.GetComponent<Button>().onClick.AddListener(action);
        }

        /// <summary>A button wired as in the inspector with its own object as the argument.</summary>
        public static void OnClick(GameObject go, Action<GameObject> action)
        {
            OnClick(go, () => action(go));
        }

        public static void OnClick(Transform root, string path, UnityAction action)
        {
            OnClick(Go(root, path), action);
        }

        public static GameObject At(GameObject go, float x, float y)
        {
            go.transform.localPosition = new Vector3(x, y, 0);
            return go;
        }

        public static GameObject Size(GameObject go, float w, float h)
        {
            ((RectTransform)go.transform).sizeDelta = new Vector2(w, h);
            return go;
        }

        public static RectTransform Rect(GameObject go)
        {
            return (RectTransform)go.transform;
        }

        /// <summary>Blank art: an empty sprite named after what it shows.</summary>
        public static Sprite Sprite(string name)
        {
            return UnityEngine.Sprite.Blank(name);
        }

        public static Sprite[] Sprites(params string[] names)
        {
            return Array.ConvertAll(names, Sprite);
        }
    }
}

// Stand-in for Unity's event system (UnityEngine.EventSystems): a raycast over the active objects' Images, topmost first.
using System.Collections.Generic;
using UnityEngine.UI;
using UnityStandIn;

namespace UnityEngine.EventSystems
{
    public class EventSystem
    {
        static EventSystem shared;

        public static EventSystem current { get { return shared ?? (shared = new EventSystem()); } }

        // Hits every active object whose Image holds the point in its world rectangle
        // (centre = position, half size = sizeDelta / 2 × lossy scale); later in hierarchy order = drawn on top = first.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            Vector2 p = eventData.position;
            foreach (GameObject go in Hooks.ActiveObjects())
            {
                Image img = go.GetComponent<Image>();
                if (img == null) continue;
                RectTransform rt = img.rectTransform;
                Vector3 c = rt.position, s = rt.lossyScale;
                float hw = rt.sizeDelta.x / 2 * Mathf.Abs(s.x), hh = rt.sizeDelta.y / 2 * Mathf.Abs(s.y);
                if (p.x >= c.x - hw && p.x <= c.x + hw && p.y >= c.y - hh && p.y <= c.y + hh)
                    raycastResults.Insert(0, new RaycastResult { gameObject = go });
            }
        }
    }

    public class PointerEventData
    {
        public Vector2 position;

        public PointerEventData(EventSystem eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }
}

// Stand-in for Unity's UI components (UnityEngine.UI): Graphic, Image, Text, Button, Toggle, Slider keep their state; nothing is drawn.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color = Color.white;

        public RectTransform rectTransform { get { return (RectTransform)transform; } }

        // No renderer: the fade is applied at once to the colour's alpha.
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            color = new Color(color.r, color.g, color.b, alpha);
        }
    }

    public class Image : Graphic
    {
        public Sprite sprite;

        // A sprite cut from a texture sets the size; a blank sprite has no pixels and keeps it.
        public void SetNativeSize()
        {
            if (sprite != null && sprite.texture != null)
                rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
        }
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent { }

        public bool interactable = true;
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    public class Toggle : MonoBehaviour
    {
        public bool isOn;
    }

    public class Slider : MonoBehaviour
    {
        [SerializeField] float m_Value;

        // Kept between 0 and 1 (the default minValue and maxValue).
        public float value { get { return m_Value; } set { m_Value = Math.Clamp(value, 0f, 1f); } }
    }
}

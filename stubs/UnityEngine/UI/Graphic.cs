// Stand-in for UnityEngine.UI's Graphic, Image, Text and ScrollRect, and UnityEngine's Canvas, CanvasGroup and TextAnchor:
// they keep the values set (nothing is drawn); a disabled canvas or a group that lets rays through hides UI from the pointer.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, LowerLeft = 6 }

    public class Canvas : Behaviour
    {
        public float planeDistance = 100f;

        public static void ForceUpdateCanvases() {}
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) {}
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Text : Graphic
    {
        [SerializeField] string m_Text = "";
        // As Unity's: a null text is kept as an empty one.
        public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public TextAnchor alignment;
        public int resizeTextMinSize = 10;
        public int resizeTextMaxSize = 40;
    }

    public class ScrollRect : UIBehaviour
    {
        [NonSerialized] public float verticalNormalizedPosition = 1f;
    }
}

// Stand-in for Unity's UI: Canvas, CanvasRenderer (alpha), UnityEngine.EventSystems.UIBehaviour and
// UnityEngine.UI's Graphic, Image and Text (with a plain size estimate for the text). Nothing is drawn.
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>
    /// Only WorldSpace is defined here, so a new Canvas's renderMode is an unnamed 0; in Unity, 0
    /// is ScreenSpaceOverlay.
    /// </summary>
    public enum RenderMode { WorldSpace = 2 }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
    }

    public class CanvasRenderer : Component
    {
        float alpha = 1f;

        public void SetAlpha(float alpha) { this.alpha = alpha; }
        public float GetAlpha() { return alpha; }
    }
}

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        public RectTransform rectTransform { get { return GetComponent<RectTransform>(); } }
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
        public bool supportRichText { get; set; } = true;

        // Plain estimate: each character is half the font size wide, each line one font size high.
        string[] Lines()
        {
            string s = text ?? "";
            if (supportRichText)
            {
                // Every span in angle brackets is dropped, while Unity removes only the rich-text
                // tags it knows and shows any other as text.
                s = Regex.Replace(s, "<[^>]*>", "");
            }
            return s.Split('\n');
        }

        public float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (string line in Lines()) longest = Mathf.Max(longest, line.Length);
                return longest * fontSize * 0.5f;
            }
        }

        // Lines wrap at the width of the text's rect.
        public float preferredHeight
        {
            get
            {
                float width = rectTransform == null ? 0 : rectTransform.rect.width;
                int count = 0;
                foreach (string line in Lines())
                {
                    float w = line.Length * fontSize * 0.5f;
                    count += width > 0 ? Mathf.Max(1, Mathf.CeilToInt(w / width)) : 1;
                }
                return count * fontSize;
            }
        }
    }
}

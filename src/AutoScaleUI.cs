/*
 * Scales a UI element every frame, in edit mode as well as play mode, by comparing the main
 * camera's pixel size with a 1280×800 reference. It can also move the element's anchored position
 * by the same factor. The factor comes from one axis, or from the smaller or larger of the two
 * axis ratios, as chosen by mode.
 */
using UnityEngine;

namespace Clock
{
    [ExecuteInEditMode]
    [AddComponentMenu("Scripts/UI/Auto Scale UI")]
    public class AutoScaleUI : MonoBehaviour
    {
        public enum ScaleMode
        {
            FitHeight,
            FitWidth,
            FitSmallest,
            FitBiggest
        }
        public const float standardScreenWidth = 1280f;
        public const float standardScreenHeight = 800f;

        public ScaleMode mode = ScaleMode.FitHeight;

        public Vector2 standardScreenSize
        {
            get
            {
                return new Vector2(standardScreenWidth, standardScreenHeight);
            }
        }

        public bool scalePosX = false;
        public float posXAtStandard = 0f;
        public bool scalePosY = false;
        public float posYAtStandard = 0f;
        public float scaleAtStandard = 1f;

        void Update()
        {
            var rectTransform = GetComponent<RectTransform>();
            // The factor stays 1 if mode holds a value outside the four cases. For example, a
            // 1920×1200 camera gives 1.5 under FitHeight, and a 1920×800 camera gives 1 under
            // FitSmallest and 1.5 under FitBiggest.
            float autoScale = 1f;
            Vector2 currentScreenSize = new Vector2(Camera.main.pixelWidth, Camera.main.pixelHeight);
            switch (mode)
            {
                case ScaleMode.FitWidth:
                    autoScale = currentScreenSize.x / standardScreenSize.x;
                    break;
                case ScaleMode.FitHeight:
                    autoScale = currentScreenSize.y / standardScreenSize.y;
                    break;
                case ScaleMode.FitSmallest:
                    autoScale = Mathf.Min(currentScreenSize.x / standardScreenSize.x,
                                          currentScreenSize.y / standardScreenSize.y);
                    break;
                case ScaleMode.FitBiggest:
                    autoScale = Mathf.Max(currentScreenSize.x / standardScreenSize.x,
                                          currentScreenSize.y / standardScreenSize.y);
                    break;
            }
            transform.localScale = Vector3.one * scaleAtStandard * autoScale;

            // Only an axis whose flag is set is overwritten: with posXAtStandard 100 and a factor
            // of 1.5, x becomes 150, and an unflagged axis keeps whatever value it already had.
            Vector2 pos = rectTransform.anchoredPosition;
            if (scalePosX)
            {
                pos.x = autoScale * posXAtStandard;
            }
            if (scalePosY)
            {
                pos.y = autoScale * posYAtStandard;
            }
            rectTransform.anchoredPosition = pos;
        }
    }
}

/*
 * Displays an integer progress value as a row or column of maxProgress child Images. Each image is
 * the size of this RectTransform and is spaced from the next by that size plus space, along the
 * chosen direction. UpdateChildImages creates, removes or repairs the children and lays them out.
 * The progress setter then enables the first progress images and disables the rest.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

[ExecuteInEditMode]
[AddComponentMenu("Scripts/UI/Image Progress Bar")]
[RequireComponent(typeof(RectTransform))]
public class IntProgressBar : MonoBehaviour
{
    private int _progress;
    public int maxProgress = 5;
    public float space = 10f;

    public Sprite sourceImage;
    public Direction direction;

    RectTransform rectTransform
    {
        get
        {
            return transform as RectTransform;
        }
    }
    Vector2 oldUISize;

    [HideInInspector]
    [SerializeField]
    List<Image> imgChildren = new List<Image>();

    public int progress
    {
        get
        {
            return _progress;
        }
        set
        {
            // The comparison uses the unclamped value, and the value is then stored clamped to the
            // range 0 to maxProgress; with maxProgress 5, setting 8 stores 5.
            if (_progress != value)
            {
                _progress = Mathf.Clamp(value, 0, maxProgress);
                UpdateProgress();
            }
        }
    }

    #region Unity fuction
    void Start()
    {
        // Starts full; if maxProgress is 0, nothing updates, because the stored value is already
        // 0.
        progress = maxProgress;
    }

    void Update()
    {
        // Application.isEditor is also true in play mode inside the editor, so a size change of
        // the bar reruns the layout there too.
        if (Application.isEditor)
        {
            if (oldUISize != rectTransform.sizeDelta)
            {
                UpdateChildImages();
            }
            oldUISize = rectTransform.sizeDelta;
        }
    }
    #endregion

    void UpdateProgress()
    {
        for (int i = 0; i < imgChildren.Count; i++)
        {
            imgChildren[i].enabled = i < progress;
        }
    }

    public enum Direction
    {
        LeftToRight,
        RightToLeft,
        TopToBottom,
        BottomToTop
    }

    public void UpdateChildImages()
    {
        //删除多余部分，补全缺失部分
        if (imgChildren.Count > maxProgress)
        {
            for (int i = maxProgress; i < imgChildren.Count; i++)
            {
                DestroyImmediate(imgChildren[i].gameObject);
            }
            imgChildren.RemoveRange(maxProgress, imgChildren.Count - maxProgress);
        }
        else if (imgChildren.Count < maxProgress)
        {
            for (int i = imgChildren.Count; i < maxProgress; i++)
            {
                imgChildren.Add(null);
            }
        }

        //筛选无效部分，如果子物体被意外删除
        for (int i = 0; i < imgChildren.Count; i++)
        {
            if (imgChildren[i] == null)
            {
                GameObject go = new GameObject("Image_" + (i + 1));
                imgChildren[i] = go.AddComponent<Image>();
                // Parenting with worldPositionStays false keeps the new Image in the bar's local
                // space.
                imgChildren[i].rectTransform.SetParent(transform, false);
            }
        }

        Vector3 startPos = Vector3.zero;
        Vector3 period = Vector3.zero;
        float w = rectTransform.sizeDelta.x;
        float h = rectTransform.sizeDelta.y;
        // This sets the step between images: for LeftToRight with width 40 and space 10, the
        // images sit at offsets 0, 50 and 100 from the bar's position.
        switch (direction)
        {
            case Direction.LeftToRight:
                period.x = w + space;
                break;
            case Direction.RightToLeft:
                period.x = -(w + space);
                break;
            case Direction.TopToBottom:
                period.y = -(h + space);
                break;
            case Direction.BottomToTop:
                period.y = h + space;
                break;
        }

        foreach (var img in imgChildren)
        {
            img.rectTransform.sizeDelta = new Vector2(w, h);
            img.rectTransform.pivot = rectTransform.pivot;
            img.rectTransform.position = GetComponent<RectTransform>().position + startPos;
            img.sprite = sourceImage;
            startPos += period;
        }
    }
}

/*
 * Shows a hint image for a named key and makes it blink: fade in, hold, fade out, then repeat.
 * keyNames and keyImages are parallel arrays matched by index. ShowKey starts the BlinkKey
 * coroutine and HideKey stops it at once. HideKeyInNextPeriod lets the current cycle finish fading
 * out, and then the coroutine clears the state and ends.
 */
using UnityEngine;
using System.Collections;

namespace Clock
{
    public class HintUI : MonoBehaviour
    {
        public string[] keyNames;
        public GameObject[] keyImages;
        GameObject currentKeyImage;

        public string currentKeyName { get; private set; }

        [Space(20)]
        public float showTime = 1f;
        public float fadeTime = 0.5f;

        float curTime;
        bool isFading = false;

        void Start()
        {
            foreach (var image in keyImages)
            {
                SetAlphaInRecursion(image, 0f);
            }
        }

        public void ShowKey(string keyName)
        {
            GameObject targetImage = null;
            for (int i = 0; i < keyNames.Length; i++)
            {
                if (keyName == keyNames[i])
                {
                    targetImage = keyImages[i];
                    break;
                }
            }
            // Unknown names are ignored. Any known name clears isFading, which cancels a pending
            // soft hide, but asking for the image already shown does not restart its blink.
            if (targetImage != null)
            {
                isFading = false;
                if (targetImage != currentKeyImage)
                {
                    if (currentKeyImage != null)
                    {
                        HideKey();
                    }
                    currentKeyImage = targetImage;
                    currentKeyName = keyName;
                    // Started by name so that HideKey can stop it with StopCoroutine using the
                    // same name.
                    StartCoroutine("BlinkKey");
                }
            }
        }

        IEnumerator BlinkKey()
        {
            CanvasRenderer canvasRenderer = currentKeyImage.GetComponent<CanvasRenderer>();
            while (true)
            {
                float curTime = 0f;
                // Alpha rises with elapsed time over fadeTime. With fadeTime 0.5 and frames of 0.1
                // seconds it steps 0, 0.2, 0.4 and reaches 1 on the sixth frame. Alpha is read
                // from the root image's own CanvasRenderer, so that object needs one.
                while (canvasRenderer.GetAlpha() < 1f)
                {
                    if (isFading)
                        break;
                    SetAlphaInRecursion(currentKeyImage, Mathf.Clamp01(curTime / fadeTime));
                    yield return new WaitForEndOfFrame();
                    curTime += Time.deltaTime;
                }

                curTime = 0f;
                while (curTime < showTime)
                {
                    if (isFading)
                        break;
                    yield return new WaitForEndOfFrame();
                    curTime += Time.deltaTime;
                }

                curTime = 0f;
                // The fade-out has no isFading check, so a soft hide still fades the image out
                // fully before the state is cleared below.
                while (canvasRenderer.GetAlpha() > 0f)
                {
                    SetAlphaInRecursion(currentKeyImage, Mathf.Clamp01(1f - curTime / fadeTime));
                    yield return new WaitForEndOfFrame();
                    curTime += Time.deltaTime;
                }

                if (isFading)
                {
                    isFading = false;
                    currentKeyImage = null;
                    currentKeyName = string.Empty;
                    break;
                }
            }
        }

        public void HideKey()
        {
            StopCoroutine("BlinkKey");
            if (currentKeyImage != null)
            {
                SetAlphaInRecursion(currentKeyImage, 0f);
                currentKeyImage = null;
            }
            currentKeyName = string.Empty;
        }

        public void HideKeyInNextPeriod()
        {
            isFading = true;
        }

        void SetAlphaInRecursion(GameObject gameObject, float alpha)
        {
            foreach (var canvasRenderer in gameObject.GetComponentsInChildren<CanvasRenderer>())
            {
                canvasRenderer.SetAlpha(alpha);
            }
        }
    }
}

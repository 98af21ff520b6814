/*
 * Spawns one hint UI from a Resources prefab on first use, keeps it following this object through
 * SyncPosition, and passes show, hide and fade requests to its HintUI. hintUIGameObject holds the
 * spawned object so later calls reuse it. Hide and fade do nothing before the first show, and with
 * a non-empty key they act only when it matches the key currently shown.
 */
using UnityEngine;

namespace Clock.Actions
{
    [AddComponentMenu("")]
    public class HintUIProxy : MonoBehaviour
    {
        protected GameObject hintUIGameObject;
        HintUI hintUI
        {
            get
            {
                if (hintUIGameObject == null)
                {
                    return null;
                }

                return hintUIGameObject.GetComponent<HintUI>();
            }
        }

        protected GameObject hintUIPrefab
        {
            get
            {
                // The prefab is loaded from Resources each time this property is read, which
                // happens only when a new instance is needed.
                return Resources.Load<GameObject>("Prefabs/_HintUI");
            }
        }

        public void ShowHintUI(string keyName, Vector3 offset)
        {
            if (hintUI == null)
            {
                hintUIGameObject = GameObject.Instantiate(hintUIPrefab);
                // The target is set only when the instance is created, while the offset below is
                // updated on every call.
                hintUIGameObject.GetComponent<SyncPosition>().target = transform;
            }

            hintUI.GetComponent<SyncPosition>().offset = offset;

            hintUI.ShowKey(keyName);
        }

        public void HideHintUI(string keyName = "")
        {
            if (hintUI == null || (!string.IsNullOrEmpty(keyName) && keyName != hintUI.currentKeyName))
            {
                return;
            }

            hintUI.HideKey();
        }

        public void FadeHintUI(string keyName)
        {
            if (hintUI == null || (!string.IsNullOrEmpty(keyName) && keyName != hintUI.currentKeyName))
            {
                return;
            }

            hintUI.HideKeyInNextPeriod();
        }
    }
}

/*
 * Hides the hint UI for a given object through its HintUIProxy, adding that component first if the
 * object lacks one, and finishes on entry.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Clock.Actions
{
    [ActionCategory("Clock")]
    public class HideHintUI : FsmStateAction
    {
        [RequiredField]
        public FsmGameObject gameObject;

        private HintUIProxy _proxy;

        public override void Reset()
        {
            gameObject = null;
        }

        public override void OnEnter()
        {
            _proxy = gameObject.Value.GetComponent<HintUIProxy>();

            // Adding the proxy on demand lets any object be used without setting it up beforehand.
            if(null == _proxy)
            {
                _proxy = gameObject.Value.AddComponent<HintUIProxy>();
            }

            _proxy.HideHintUI(string.Empty);

            Finish();
        }
    }

}

/*
 * Asks the scene's RecoverCenter for a recover value at a point tied to the target and stores it
 * in factor, by default every frame since Reset turns isEveryFrame on. The point is the target's
 * CounterObject.recoverCenter when it has one, else the target's own position.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;

namespace Clock.Actions
{
    [ActionCategory("Clock")]
    [Tooltip("Get time recover value")]
    public class GetTimeRecoverFactor : FsmStateAction
    {
        [RequiredField]
        public FsmOwnerDefault gameObject;

        [ActionSection("Storage")]
        [UIHint(UIHint.Variable)]
        public FsmFloat factor;

        [ActionSection("Optional")]
        public bool isEveryFrame;

        public override void Reset()
        {
            gameObject = null;
            factor = null;
            isEveryFrame = true;
        }

        public override void OnEnter()
        {
            DoGetTimeRecoverFactor();

            if(!isEveryFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoGetTimeRecoverFactor();
        }

        private void DoGetTimeRecoverFactor()
        {
            var target = Fsm.GetOwnerDefaultTarget(gameObject);

            // No target means nothing is written this frame.
            if( null == target)
            {
                return;
            }

            // The scene is searched on every call; with no RecoverCenter present factor keeps its
            // last value.
            var recovCenter = Object.FindObjectOfType<RecoverCenter>();

            var counter = target.GetComponent<CounterObject>();
            if( null != recovCenter)
            {
                var recoverCenter = target.transform.position;
                if(null != counter)
                {
                    recoverCenter = counter.recoverCenter;
                }

                factor.Value = recovCenter.GetRecoverValue(recoverCenter);
            }
        }
    }
}

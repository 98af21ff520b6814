/*
 * Asks the owner's CounterObject whether a named phase is in its stack, stores the answer and
 * sends sendEvent when it is. It runs once on entry or every frame with isEveryFrame, and in that
 * mode the event repeats on each frame the phase is still present.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Clock.Actions
{
    [ActionCategory("Clock")]
    public class IsPhaseInStack : FsmStateAction
    {
        [RequiredField]
        [CheckForComponent(typeof(CounterObject))]
        public FsmOwnerDefault gameObject;

        public FsmString phaseName;

        [UIHint(UIHint.Variable)]
        public FsmBool storeResult;

        [Tooltip("Send event if phase is in stack")]
        public FsmEvent sendEvent;

        public bool isEveryFrame;

        public override void Reset()
        {
            gameObject = null;
            phaseName = null;
            storeResult = null;
            isEveryFrame = false;
        }

        public override void OnEnter()
        {
            DoCheck();

            if(!isEveryFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoCheck();
        }

        private void DoCheck()
        {
            var ownerGameObject = Fsm.GetOwnerDefaultTarget(gameObject);
            var component = ownerGameObject.GetComponent<CounterObject>();
            // The name is passed as typed; how names are matched is decided by
            // CounterObject.IsPhaseInStack.
            storeResult.Value = component.IsPhaseInStack(phaseName.Value);

            if(storeResult.Value)
            {
                Fsm.Event(sendEvent);
            }
        }
    }

}

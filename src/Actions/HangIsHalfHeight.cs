/*
 * Stores whether a CliffPoint judges the CharacterController2D on the owner to be at half climb
 * height and sends sendEvent when so. A single check runs on entry, or one per frame when
 * isEveryFrame is set, and in that mode the event is sent again on every frame the result stays
 * true.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Clock.Actions
{
    [ActionCategory("Clock")]
    public class HangIsHalfHeight : FsmStateAction
    {
        [Tooltip("GameObject which has CharacterController2D")]
        [RequiredField]
        [CheckForComponent(typeof(CharacterController2D))]
        public FsmOwnerDefault gameObject;

        [RequiredField]
        [CheckForComponent(typeof(CliffPoint))]
        [Tooltip("GameObject which has CliffPoint component")]
        public FsmGameObject targetGameObject;

        public FsmEvent sendEvent;

        [UIHint(UIHint.Variable)]
        public FsmBool storeResult;

        public bool isEveryFrame;

        public override void Reset()
        {
            gameObject = null;
            // Resetting to a new FsmGameObject with UseVariable set makes the field default to
            // picking an FSM variable.
            this.targetGameObject = new FsmGameObject();
            targetGameObject.UseVariable = true;
            sendEvent = null;
            storeResult = null;
            isEveryFrame = false;
        }

        public override void OnEnter()
        {
            DoCheckHangIsHalfHeight();

            if(!isEveryFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoCheckHangIsHalfHeight();
        }

        private void DoCheckHangIsHalfHeight()
        {
            var characterController = Fsm.GetOwnerDefaultTarget(gameObject).GetComponent<CharacterController2D>();
            var cliffPoint = targetGameObject.Value.GetComponent<CliffPoint>();

            // storeResult is written first, so the variable is already up to date when the event
            // moves the FSM on.
            storeResult.Value = cliffPoint.IsHalfClimb(characterController);
            if (storeResult.Value)
            {
                Fsm.Event(sendEvent);
            }
        }
    }

}

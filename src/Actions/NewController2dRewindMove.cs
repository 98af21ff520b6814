/*
 * Calls the controller's RewindMove on entry and on each update until it returns true, then sends
 * finishEvent and finishes.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace Clock.Actions
{
    [ActionCategory("Character 2d")]
    public class NewController2dRewindMove : FsmStateAction
    {
        [CheckForComponent(typeof(CharacterController2DNew))]
        [RequiredField]
        public FsmOwnerDefault gameObject;

        [ActionSection("Event")]
        public FsmEvent finishEvent;

        public override void Reset()
        {
            gameObject = null;
            finishEvent = null;
        }

        public override void OnEnter()
        {
            // There is no Finish here and no isEveryFrame option, so the action keeps running
            // until RewindMove reports that it is done.
            this.DoRewindMove();
        }

        public override void OnUpdate()
        {
            this.DoRewindMove();
        }

        private void DoRewindMove()
        {
            var c = Fsm.GetOwnerDefaultTarget(gameObject).GetComponent<CharacterController2DNew>();
            if (c.RewindMove())
            {
                Fsm.Event(finishEvent);
                Finish();
            }
        }
    }
}

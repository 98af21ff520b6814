/*
 * Sends validEvent when horizontal input can move the character, judged from the controller's
 * collision flags and the two blocked flags, once on entry and, with isEveryFrame on, on each
 * update.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Clock.Actions
{
    [ActionCategory("Character 2d")]
    public class NewController2dCheckMovement : FsmStateAction
    {
        [RequiredField]
        public FsmOwnerDefault gameObject;

        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmFloat horiAxis;

        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmBool isLeftBlocked;

        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmBool isRightBlocked;

        [ActionSection("Result")]
        public FsmEvent validEvent;

        [ActionSection("Optional")]
        public bool isEveryFrame;

        public override void Reset()
        {
            gameObject = null;
            horiAxis = null;
            isLeftBlocked = null;
            isRightBlocked = null;
            isEveryFrame = false;
        }

        public override void OnEnter()
        {
            this.DoCheckMovement();

            if (!this.isEveryFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            this.DoCheckMovement();
        }

        private void DoCheckMovement()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
            if (go == null)
            {
                return;
            }
            var cFlags = go.GetComponent<CharacterController2DNew>().collisionFlags;
            // && binds tighter than ||, so movement is valid if the controller reports no side
            // contact and the axis is non-zero, or if the axis points toward a side not flagged as
            // blocked; for example, axis 1 with a side contact but isRightBlocked false passes,
            // while axis -1 with a side contact and isLeftBlocked true does not.
            if ( (cFlags & CollisionFlags.Sides) == 0 && horiAxis.Value != 0f ||
                (horiAxis.Value > 0f && !isRightBlocked.Value || horiAxis.Value < 0f && !isLeftBlocked.Value) )
            {
                Fsm.Event(validEvent);
                return;
            }
        }
    }
}

/*
 * Tracks whether the character is still on a given ladder by testing a point offset from it
 * against the ladder's colliders. It stores the answer in result and sends outEvent once the
 * character is off the ladder; while it is on, the action hands the controller a
 * lastStablePosition. lastPosition carries the owner's position from one check to the next,
 * starting from its position on entry.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Clock
{
	[ActionCategory("Character 2d")]
	public class NewController2dCheckInStair : FsmStateAction
	{
		[RequiredField]
		public FsmOwnerDefault gameObject;

		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmGameObject ladderGO;

        [RequiredField]
        [UIHint(UIHint.Variable)]
        public FsmFloat faceDirection;

        [RequiredField]
        public FsmFloat xOffset;

		[UIHint(UIHint.Variable)]
		[ActionSection("Result")]
		public FsmBool result;

        [UIHint(UIHint.Variable)]
        public FsmEvent outEvent;

        [ActionSection("Optional")]
		public bool isEveryFrame;

		private Vector3 lastPosition;

        public override void Reset()
        {
            gameObject = null;
            ladderGO = null;
            faceDirection = null;
            xOffset = null;
            outEvent = null;
            isEveryFrame = false;
        }

        public override void OnEnter()
        {
            lastPosition = Fsm.GetOwnerDefaultTarget(gameObject).transform.position;
            this.DoCheckInStair();

            if (!this.isEveryFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            this.DoCheckInStair();
        }

        private void DoCheckInStair()
        {
            var goc = Fsm.GetOwnerDefaultTarget(gameObject);
            bool isInStair = false;

            // The point is shifted against the facing: faceDirection 1, xOffset 0.5 and position
            // (3, 2) test the point (2.5, 2).
            Vector2 p = (Vector2)goc.transform.position - (Vector2.right * faceDirection.Value * xOffset.Value);
            if (goc != null && ladderGO.Value != null)
            {
                // Only a collider whose own GameObject is ladderGO counts, not colliders on its
                // children.
                foreach(var c in Physics2D.OverlapPointAll(p))
                {
                    if (c.gameObject == ladderGO.Value)
                    {
                        isInStair = true;
                        break;
                    }
                }

                result.Value = isInStair;

                if (!isInStair)
                {
                    Fsm.Event(outEvent);
                }
                else
                {
                    // The stored position lags one check behind, so NewController2dCheckFalling
                    // measures drops from where the character stood at the previous check.
                    goc.GetComponent<CharacterController2DNew>().lastStablePosition = lastPosition;
                    lastPosition = goc.transform.position;
                }
            }
        }
    }
}

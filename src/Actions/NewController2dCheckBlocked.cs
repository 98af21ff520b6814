/*
 * Flags which side the character is blocked on and sends blockedEvent. The check counts as blocked
 * when the controller reports a side collision or the horizontal stick is at zero. The stick's
 * sign then picks the flag. It runs once or every frame.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Clock.Actions
{
	[ActionCategory("Character 2d")]
	public class NewController2dCheckBlocked : FsmStateAction
	{
		[RequiredField]
		public FsmOwnerDefault gameObject;
		
		[UIHint(UIHint.Variable)]
		[RequiredField]
		public FsmFloat horiAxis;

		[ActionSection("Result")]
		[UIHint(UIHint.Variable)]
		public FsmBool isLeftBlocked;
		
		[UIHint(UIHint.Variable)]
		public FsmBool isRightBlocked;
		
		public FsmEvent blockedEvent;
		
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
			DoCheckBlocked();
			
			if (!isEveryFrame) {
				Finish();
			}
		}
		
		public override void OnUpdate()
		{
			DoCheckBlocked();
		}
		
		private void DoCheckBlocked()
		{
			GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
			
			if (go == null) {
				return;
			}
			
			CollisionFlags collisionFlags = go.GetComponent<CharacterController2DNew>().collisionFlags;

			// Both flags are cleared on each call, so they only reflect the current frame.
			isLeftBlocked.Value = false;
			isRightBlocked.Value = false;

			// A zero stick also takes this branch: blockedEvent is sent with both flags false,
			// while a side hit with stick -1 sets only isLeftBlocked.
			if ((collisionFlags&CollisionFlags.CollidedSides) != 0 || horiAxis.Value == 0f)
			{
				if (horiAxis.Value < 0f)
				{
					isLeftBlocked.Value = true;
				}
				else if (horiAxis.Value > 0f)
				{
					isRightBlocked.Value = true;
				}

				Fsm.Event(blockedEvent);

			}
		}
	}
}

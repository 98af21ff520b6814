/*
 * Each frame it records the last position where the CharacterController2D stood stably grounded
 * with no vertical velocity. It reports a fall when the object has dropped more than fallenHeight
 * below that point, or, optionally, moves faster than a body falling that height from rest. It
 * never finishes, so the check repeats while the state is active.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Clock
{
	[Tooltip("Get last stable position")]
	public class Controller2dCheckFallen : FsmStateAction
	{
		[RequiredField]
		[Tooltip("GameObject which has CharacterController2D")]
		[CheckForComponent(typeof(CharacterController2D))]
		public FsmOwnerDefault gameObject;
		[RequiredField]
		[Tooltip("The height is bigger than what value, the action will be treat as fallen")]
		public FsmFloat fallenHeight;
		[Tooltip("True if also checking speed while checking fallen")]
		public bool checkFallenSpeed;
		[RequiredField]
		[Tooltip("Store last stable position")]
		[UIHint(UIHint.Variable)]
		public FsmVector3 storeStablePosition;
		[UIHint(UIHint.Variable)]
		public FsmBool storeIsFallen;
		public FsmEvent fallenEvent;

		private Vector3 lastStablePosition;
		private float fallenSpeed;

		public override void Reset()
		{
			gameObject = null;
			fallenHeight = 0f;
			checkFallenSpeed = true;
			storeStablePosition = null;
			storeIsFallen = null;
			fallenEvent = null;
		}

		public override void OnUpdate()
		{
			DoController2dGetLastStablePosition();
		}

		void DoController2dGetLastStablePosition()
		{
			CharacterController2D c2d = Fsm.GetOwnerDefaultTarget(gameObject).GetComponent<CharacterController2D>();
			Vector3 currPos = c2d.transform.position;
			
			if (c2d.velocity.y == 0 && c2d.isStablyGrounded)
			{
				lastStablePosition = currPos;

				storeStablePosition.Value = lastStablePosition;
			}

			// sqrt(2h/g) is the time to fall h from rest, and multiplying by g gives the speed at
			// that moment, sqrt(2gh). With g 9.81 and h 2 this is about 6.26. A fallenHeight of 0
			// makes any motion count as fallen.
			fallenSpeed = Physics2D.gravity.magnitude * Mathf.Sqrt(2 * fallenHeight.Value / Physics2D.gravity.magnitude);

			if (lastStablePosition.y - currPos.y > fallenHeight.Value
				|| (checkFallenSpeed && c2d.velocity.magnitude > fallenSpeed))
			{
				storeIsFallen.Value = true;
				Fsm.Event(fallenEvent);
			}
			else
			{
				storeIsFallen.Value = false;
			}
		}
	}
}

/*
 * Moves the character toward a hang point beside a cliff at a constant speed, then reports
 * completion. OnEnter fixes the target as the cliff position plus the offset, with x mirrored by
 * facing, and derives a velocity that covers the gap in `time` seconds. Each update hands out one
 * frame's step through storeMotion. After the displacement is used up, the next update writes the
 * exact remaining gap and sends finishedEvent.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Clock.Actions
{
	[ActionCategory("Character 2d")]
	[Tooltip("Calculating motion to hang target position")]
	public class NewController2dCalculateHangMotion : FsmStateAction
	{
		[RequiredField]
		public FsmOwnerDefault gameObject;

		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmGameObject cliffGameObject;

		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmFloat faceDirection;

		[RequiredField]
		public FsmFloat time;
		
		[RequiredField]
		[Tooltip("Offset of cliff position, Remember this offset comsume cliff is on the right")]
		public FsmVector2 offset;

		[UIHint(UIHint.Variable)]
		[ActionSection("Storage")]
		[RequiredField]
		public FsmVector2 storeMotion;
		
		[ActionSection("Result")]
		public FsmEvent finishedEvent;


		/// <summary>
		/// World position the character must end at; it is kept for the final correction step.
		/// </summary>
		private Vector2 targetPos;

		private Vector2 displacement;
		private Vector2 velocity;

		
		public override void Reset()
		{
			gameObject = null;
			cliffGameObject = null;
			faceDirection = null;
			time = 0.5f;
			offset = null;
			storeMotion = null;
			finishedEvent = null;
		}
		
		public override void OnEnter()
		{
			GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
			
			if (cliffGameObject.Value == null || go == null)
			{
				return;
			}

			Vector2 offset2 = offset.Value;
			offset2.x *= faceDirection.Value;

			targetPos = (Vector2)cliffGameObject.Value.transform.position+offset2;

			displacement = targetPos-(Vector2)go.transform.position;
			// Example: a gap of (0.5, 1) with time 0.5 gives velocity (1, 2) per second.
			velocity = displacement/time.Value;



			DoCalculateHangMotion();
		}
		
		public override void OnUpdate()
		{
			DoCalculateHangMotion();
		}
		
		private void DoCalculateHangMotion()
		{
			if (displacement.magnitude != 0f)
			{
				Vector2 deltaDisplacement = velocity*Time.deltaTime;
				
				// The last step is trimmed to the remainder so the summed steps equal the original
				// displacement.
				if (deltaDisplacement.magnitude > displacement.magnitude)
				{
					deltaDisplacement = displacement;
					displacement = Vector2.zero;
				}
				else
				{
					displacement -= deltaDisplacement;
				}
				
				// The step is only stored; moving the character by it is left to whatever reads
				// storeMotion.
				storeMotion.Value = deltaDisplacement;
			}
			else
			{
				
				// This branch runs on the update after the final step, or at once if the
				// displacement was zero from the start.
				GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
				
				if (cliffGameObject.Value == null || go == null)
				{
					return;
				}

				// Writes the true remaining gap from the current position rather than zero, so
				// drift from the applied steps is removed before finishing.
				storeMotion.Value = targetPos-(Vector2)go.transform.position;

				Fsm.Event(finishedEvent);
			}
		}
	}
}

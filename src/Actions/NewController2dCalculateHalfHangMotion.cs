/*
 * Moves the character onto the point where a half climb takes over the Climb clip, and records how
 * far into that clip this is. OnEnter finds the clip time whose vertical offset matches the
 * character's height relative to the cliff. It turns that time into the target position and a
 * constant velocity that covers the gap in `time` seconds. Each update then hands out one frame's
 * step through storeMotion until the remaining displacement is used up.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Clock.Actions
{
	[ActionCategory("Character 2d")]
	[Tooltip("Calculating motion to half climb")]
	public class NewController2dCalculateHalfHangMotion : FsmStateAction
	{
		[RequiredField]
		public FsmOwnerDefault gameObject;

		[UIHint(UIHint.Variable)]
		[RequiredField]
		public FsmGameObject cliffGameObject;

		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmFloat faceDirection;

		[RequiredField]
		public FsmFloat time;

		[RequiredField]
		[Tooltip("Offset of cliff position, remember this offset comsume cliff is on the right")]
		public FsmVector2 offset;

		[UIHint(UIHint.Variable)]
		[ActionSection("Storage")]
		[RequiredField]
		public FsmVector2 storeMotion;
		
		[UIHint(UIHint.Variable)]
		[RequiredField]
		public FsmFloat halfClimbPercent;

		/// <summary>
		/// Climb clip delta from its start to the matched clip time, in right-facing cliff space.
		/// </summary>
		private Vector2 startOffset;

		/// <summary>
		/// Distance still to be travelled; it is zeroed when the last step is handed out.
		/// </summary>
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
		}

		public override void OnEnter()
		{
			GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
			
			// On this early return nothing is computed, so the displacement and velocity from any
			// earlier entry stay in use.
			if (cliffGameObject.Value == null || go == null)
			{
				return;
			}
			
			CharacterAnimation animation = go.GetComponent<CharacterAnimation>();

			Vector3 displace = go.transform.position-cliffGameObject.Value.transform.position;
			// The character's position relative to the offset point, in world axes.
			Vector2 disp2 = (Vector2)displace-offset.Value;

			float climbStartPoint = animation.AnimReverseEvaluateY(animation.FindClip("Climb"),disp2.y, 0.01f, 0.01f);
			// The matched clip time is stored as a fraction of the clip period, for example 0.3 s
			// of a 0.6 s clip gives 0.5.
			halfClimbPercent.Value = climbStartPoint/animation.GetAnimationPeriod(animation.FindClip("Climb"));
			startOffset = animation.AnimEvaluateDeltaFromStart(animation.FindClip("Climb"), climbStartPoint);
			
			Vector2 targetPos2 = offset.Value+startOffset;
			// The offset assumes the cliff is on the right, so x is mirrored by the facing sign.
			targetPos2.x *= faceDirection.Value;
			
			// Gap from the character to cliff + target; dividing it by time gives the constant
			// velocity, for example (1, 0) over 0.5 s gives (2, 0).
			displacement = -((Vector2)go.transform.position-(Vector2)cliffGameObject.Value.transform.position-targetPos2);
			velocity = displacement/time.Value;

			DoCalculateHalfHangMotion();
		}
		
		public override void OnUpdate()
		{
			DoCalculateHalfHangMotion();
		}

		private void DoCalculateHalfHangMotion()
		{
			if (displacement.magnitude != 0f)
			{
				Vector2 deltaDisplacement = velocity*Time.deltaTime;

				// Once the remaining distance is shorter than a full frame's step, the step is cut
				// to exactly the remainder so the move never overshoots.
				if (deltaDisplacement.magnitude > displacement.magnitude)
				{
					deltaDisplacement = displacement;
					displacement = Vector2.zero;
				}
				else
				{
					displacement -= deltaDisplacement;
				}
				
				storeMotion.Value = deltaDisplacement;
			}
			else
			{
				storeMotion.Value = Vector2.zero;
			}

		}
	}
}

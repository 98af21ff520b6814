/*
 * Updates the airborne horizontal motion while falling and derives the animation parameters. The
 * stick can only slow the motion in the facing direction and never reverse it. Vertical motion is
 * replaced by the controller's fallenSpeed. Because motion is both read and written back, the
 * reductions accumulate over frames when isEveryFrame is set.
 */
using UnityEngine;
using HutongGames.PlayMaker;
	
namespace Clock.Actions
{
	[ActionCategory("Character 2d")]
	public class NewController2dCalculateJumpFallingParam : FsmStateAction
	{
		[RequiredField]
		public FsmOwnerDefault gameObject;

		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmFloat horiAxis;
		
		[UIHint(UIHint.Variable)]
		[RequiredField]
		public FsmFloat maxMoveSpeed;

		[UIHint(UIHint.Variable)]
		[RequiredField]
		public FsmFloat faceDirection;

		[UIHint(UIHint.Variable)]
		[RequiredField]
		[ActionSection("Modify")]
		public FsmVector2 motion;

		[ActionSection("Storage")]
		[UIHint(UIHint.Variable)]
		public FsmFloat horiAnimParam;
		
		[UIHint(UIHint.Variable)]
		public FsmFloat vertAnimParam;
		
		[ActionSection("Optional")]
		public bool isEveryFrame;
		
		public override void Reset()
		{
			gameObject = null;
			horiAxis = null;
			maxMoveSpeed = null;
			motion = null;
			horiAnimParam = null;
			vertAnimParam = null;
			isEveryFrame = false;
		}
		
		public override void OnEnter()
		{
			DoCalculateJumpFallingParam();
			
			if (!isEveryFrame) {
				Finish();
			}
		}
		
		public override void OnUpdate()
		{
			DoCalculateJumpFallingParam();
		}

		private void DoCalculateJumpFallingParam()
		{
			// Reads fallenSpeed from the CharacterController2DNew on the owner each call.
			float fallSpeed = Fsm.GetOwnerDefaultTarget(gameObject).GetComponent<CharacterController2DNew>().fallenSpeed;

			Vector2 calMotion = motion.Value;

			if (faceDirection.Value > 0f)
			{
				// Facing right, only a leftward stick subtracts from x, and x then stops at zero;
				// for example x 0.1 with a stick step of -0.15 ends at 0.
				calMotion.x += Mathf.Min(0, horiAxis.Value*maxMoveSpeed.Value*Time.deltaTime);
				calMotion.x = Mathf.Max(0, calMotion.x);
			}
			else
			{
				// This mirrors the right-facing case: only a rightward stick adds to x, and x
				// cannot go above zero.
				calMotion.x += Mathf.Max(0, horiAxis.Value*maxMoveSpeed.Value*Time.deltaTime);
				calMotion.x = Mathf.Min(0, calMotion.x);
			}

			calMotion.y = fallSpeed;

			// Cubing the speed ratio makes the parameter fall off quickly; for example half of max
			// speed gives 0.125.
			horiAnimParam.Value = Mathf.Pow(Mathf.Abs(calMotion.x/maxMoveSpeed.Value), 3f);
			vertAnimParam.Value = calMotion.y;

			motion.Value = calMotion;
		}
	}
}

/*
 * Derives the rising-jump animation parameters from the current motion without changing the
 * motion. The horizontal parameter is the speed as a linear fraction of maxMoveSpeed. The vertical
 * parameter is the raw vertical motion. It runs once, or every frame if isEveryFrame is set.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Clock.Actions
{
	[ActionCategory("Character 2d")]
	public class NewController2dCalculateJumpRisingParam : FsmStateAction
	{
		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmVector2 motion;
		
		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmFloat maxMoveSpeed;

		[ActionSection("Storage")]
		[UIHint(UIHint.Variable)]
		public FsmFloat horiAnimParam;
		
		[UIHint(UIHint.Variable)]
		public FsmFloat vertAnimParam;
		
		[ActionSection("Optional")]
		public bool isEveryFrame;
		
		public override void Reset()
		{
			motion = null;
			horiAnimParam = null;
			vertAnimParam = null;
			isEveryFrame = false;
		}
		
		public override void OnEnter()
		{
			DoCalculateJumpRisingParam();
			
			if (!isEveryFrame) {
				Finish();
			}
		}
		
		public override void OnUpdate()
		{
			DoCalculateJumpRisingParam();
		}

		private void DoCalculateJumpRisingParam()
		{
			Vector2 calMotion = motion.Value;

			// The ratio is linear here, unlike the cubed value used while falling; for example x 2
			// with max 4 gives 0.5.
			horiAnimParam.Value = Mathf.Abs(calMotion.x/maxMoveSpeed.Value);
			vertAnimParam.Value = calMotion.y;
		}
	}
}

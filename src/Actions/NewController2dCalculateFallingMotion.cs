/*
 * Turns the stored motion into this frame's falling motion and writes it to storeMotion. When the
 * stick points against the horizontal motion, the whole vector is scaled down. The horizontal part
 * is then capped to one frame of moveSpeed. It runs once, or every frame if isEveryFrame is set.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Clock.Actions
{
	[ActionCategory("Character 2d")]
	public class NewController2dCalculateFallingMotion : FsmStateAction
	{
		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmVector2 motion;
		
		[UIHint(UIHint.Variable)]
		[RequiredField]
		public FsmFloat moveSpeed;

		[RequiredField]
		public FsmFloat horiAxis;

		[UIHint(UIHint.Variable)]
		[ActionSection("Storage")]
		[RequiredField]
		public FsmVector2 storeMotion;
		
		[ActionSection("Optional")]
		public bool isEveryFrame;
		
		public override void Reset()
		{
			motion = null;
			horiAxis = null;
			storeMotion = null;
		}
		
		public override void OnEnter()
		{
			DoCalculateFallingMotion();
			
			if (!isEveryFrame) {
				Finish();
			}
		}
		
		public override void OnUpdate()
		{
			DoCalculateFallingMotion();
		}
		
		private void DoCalculateFallingMotion()
		{
			Vector2 calMotion = Vector2.zero;

			// A negative product means the stick and the motion point opposite ways; if either is
			// zero, the motion is kept as it is.
			if (motion.Value.x*horiAxis.Value < 0f)
			{
				// Example: motion (4, -2) with moveSpeed 4 has divisor |4/4|+1 = 2, so the result
				// is (2, -1).
				calMotion = motion.Value/(Mathf.Abs(motion.Value.x/moveSpeed.Value)+1f);
			}
			else
			{
				calMotion = motion.Value;
			}

			calMotion.x = Mathf.Clamp(calMotion.x, -moveSpeed.Value*Time.deltaTime, moveSpeed.Value*Time.deltaTime); 


			storeMotion.Value = calMotion;
		}
	}
}

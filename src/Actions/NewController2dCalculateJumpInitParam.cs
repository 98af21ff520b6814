using UnityEngine;
using HutongGames.PlayMaker;

namespace Clock.Actions
{
	/// <summary>
	/// Works out a jump's initial vertical speed from gravity, the target height and the total jump
	/// time.
	/// </summary>
	[ActionCategory("Character 2d")]
	public class NewController2dCalculateJumpInitParam : FsmStateAction
	{
		[RequiredField]
		[CheckForComponent(typeof(CharacterController2DNew))]
		public FsmOwnerDefault gameObject;

		[RequiredField]
		public FsmFloat height;

		[RequiredField]
		public FsmFloat time;

		[RequiredField]
		public FsmFloat faceDirection;

		[RequiredField]
		public FsmFloat maxMoveSpeed;

		[ActionSection("Storage")]
		[UIHint(UIHint.Variable)]
		public FsmVector2 motion;
		
		[UIHint(UIHint.Variable)]
		public FsmFloat risingTime;


		public override void Reset()
		{
			gameObject = null;
			height = 0.5f;
			time = 0.8f;
			motion = null;
			risingTime = null;
		}

		public override void OnEnter()
		{
			// The square root below needs restTime squared to be at least 2h/g, and this check only
			// roughly screens inputs that fail that.
			if (height.Value < 0 || time.Value < 0 || Mathf.Pow(time.Value, 2f) < 0.8f*height.Value)
			{
				Debug.LogError("Can't calculate jump initialize parameter, input is not valid");
				return;
			}


			float g = Mathf.Abs(Fsm.GetOwnerDefaultTarget(gameObject).GetComponent<CharacterController2DNew>().gravity);

			

			// t0 is the time to fall height under g, taken off the total time before solving for
			// the rise.
			float t0 = Mathf.Sqrt(2*height.Value/(g));

			float restTime = time.Value-t0;
			
			float jumpSpeedY = g*(restTime-Mathf.Sqrt(restTime*restTime-2*height.Value/g));

			float risingT = jumpSpeedY/g;

			float fallingT = restTime-risingT;

			float jumpSpeedX = Mathf.Sign(motion.Value.x)*Mathf.Max(Mathf.Abs(motion.Value.x), maxMoveSpeed.Value);

			// Sign(0) returns 1 in Unity, so a zero x would otherwise become a full-speed jump.
			if (Mathf.Approximately(motion.Value.x, 0f))
			{
				jumpSpeedX = 0f;
			}

			Vector2 calMotion = new Vector2(jumpSpeedX/Time.deltaTime*1.2f, jumpSpeedY);

			calMotion.x = Mathf.Sign(calMotion.x)*Mathf.Min(Mathf.Abs(calMotion.x), Mathf.Abs(maxMoveSpeed.Value));

			motion.Value = calMotion;
			// The launch speed is held for fallingT, then the jump coasts up for risingT to height and
			// falls for t0, landing at time.
			// The fallingT value is stored into risingTime.
			risingTime.Value = fallingT;

			Finish();
		}
	}
}

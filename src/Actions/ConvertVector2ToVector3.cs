/*
 * Copies a Vector2 FSM value into a Vector3 variable with z set to 0. It does this on entering the
 * state, every frame when isEveryFrame is set, and once more when the state exits, so the stored
 * value matches the input at the moment of leaving.
 */
namespace Clock.Actions
{
	using HutongGames.PlayMaker;
	using UnityEngine;

	[ActionCategory("Vector2")]
	public class ConvertVector2ToVector3 : FsmStateAction
	{
		[RequiredField]
		public FsmVector2 vector2;
		
		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmVector3 storeVector3;

		public bool isEveryFrame;

		public override void Reset()
		{
			vector2 = null;
			storeVector3 = null;
			isEveryFrame = false;
		}

		public override void OnEnter()
		{
			DoConvertVector2ToVector3();

			if (!isEveryFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			DoConvertVector2ToVector3();
		}

		public override void OnExit()
		{
			DoConvertVector2ToVector3();
		}

		void DoConvertVector2ToVector3()
		{
			storeVector3.Value = vector2.Value;
		}
	}
}

/*
 * Copies a Vector3 FSM value into a Vector2 variable, dropping z. It does this on entering the
 * state, every frame when isEveryFrame is set, and once more on exit, so the output matches the
 * input at the moment of leaving.
 */
namespace Clock.Actions
{
	using HutongGames.PlayMaker;
	using UnityEngine;

	[ActionCategory("Vector3")]
	public class ConvertVector3ToVector2 : FsmStateAction
	{
		[RequiredField]
		public FsmVector3 vector3;
		
		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmVector2 storeVector2;

		public bool isEveryFrame;

		public override void Reset()
		{
			vector3 = null;
			storeVector2 = null;
			isEveryFrame = false;
		}

		public override void OnEnter()
		{
			DoConvertVector3ToVector2();

			if (!isEveryFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			DoConvertVector3ToVector2();
		}

		public override void OnExit()
		{
			DoConvertVector3ToVector2();
		}

		void DoConvertVector3ToVector2()
		{
			storeVector2.Value = vector3.Value;
		}
	}
}

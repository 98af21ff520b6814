/*
 * Copies a CharacterController2D's velocity into FSM variables, both as a whole vector and as
 * separate x and y floats. It runs once on entering the state, or every frame when isEveryFrame is
 * set.
 */
namespace Clock.Actions
{
	using HutongGames.PlayMaker;
	using UnityEngine;
	using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

	[ActionCategory("Character 2d")]
	public class Controller2dGetVelocity : FsmStateAction
	{
		[CheckForComponent(typeof(CharacterController2D))]
		[Tooltip("The GameObject to stop.")]
		[RequiredField]
		public FsmOwnerDefault gameObject;

		[UIHint(UIHint.Variable)]
		public FsmVector2 storeResult;
		[UIHint(UIHint.Variable)]
		public FsmFloat storeX;
		[UIHint(UIHint.Variable)]
		public FsmFloat storeY;

		public bool isEveryFrame;

		public override void Reset()
		{
			gameObject = null;
			storeResult = null;
			storeX = null;
			storeY = null;
			isEveryFrame = false;
		}

		public override void OnEnter()
		{
			DoController2dGetVelocity();
			
			if (!isEveryFrame)
			{
				Finish();
			}
		}
		
		public override void OnUpdate() 
		{
			DoController2dGetVelocity();
		}
		
		void DoController2dGetVelocity() 
		{
			var go = Fsm.GetOwnerDefaultTarget(gameObject);
			var controller2d = go.GetComponent<CharacterController2D>();

			// All three outputs come from the controller's velocity in the same call, so a
			// velocity of (3,-2) stores (3,-2), 3 and -2.
			storeResult.Value = controller2d.velocity;
			storeX.Value = controller2d.velocity.x;
			storeY.Value = controller2d.velocity.y;
		}
	}
}

/*
 * Every frame while the state is active, passes a speed value to a CharacterController2D's
 * SimpleMove, and the action never finishes on its own. The controller is looked up again only
 * when the resolved target object changes. A missing target or component makes the frame do
 * nothing.
 */
namespace Clock.Actions
{
	using HutongGames.PlayMaker;
	using UnityEngine;
	using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

	[ActionCategory("Character 2d")]
	[Tooltip("Moves a Game Object with a Character Controller 2D. Velocity along the y-axis is ignored. Speed is in meters/s. Gravity is automatically applied.")]
	public class Controller2dSimpleMove : FsmStateAction
	{
		[RequiredField]
		[CheckForComponent(typeof(CharacterController2D))]
		[Tooltip("The GameObject to move.")]
		public FsmOwnerDefault gameObject;

		[RequiredField]
		[Tooltip("Multiply the movement vector by a speed factor.")]
		public FsmFloat speed;

		// cache for optimization
		GameObject previousGo;
		CharacterController2D controller2d;

		public override void Reset()
		{
			gameObject = null;
			speed = new FsmFloat { UseVariable = true };
		}

		public override void OnUpdate()
		{
			var go = Fsm.GetOwnerDefaultTarget(gameObject);
			if (go == null)
			{
				return;
			}
			
			if (go != previousGo)
			{
				controller2d = go.GetComponent<CharacterController2D>();
				previousGo = go;
			}
			
			if (controller2d != null)
			{
				// speed is read every frame, so a variable can change it while the action runs.
				controller2d.SimpleMove(speed.Value);
			}
		}
	}
}

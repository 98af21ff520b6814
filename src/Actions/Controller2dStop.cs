/*
 * On entering the state, moves a CharacterController2D by a zero vector, also calls SimpleMove
 * with zero speed when useGravity is set, and then finishes at once.
 */
namespace Clock.Actions
{
	using HutongGames.PlayMaker;
	using UnityEngine;
	using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

	[ActionCategory("Character 2d")]
	[Tooltip("Make a CharacterController2D stop")]
	public class Controller2dStop : FsmStateAction
	{
		[CheckForComponent(typeof(CharacterController2D))]
		[Tooltip("The GameObject to stop.")]
		[RequiredField]
		public FsmOwnerDefault gameObject;

		public bool useGravity;

		
		public override void OnEnter()
		{
			var go = Fsm.GetOwnerDefaultTarget(gameObject);
			var controller2d = go.GetComponent<CharacterController2D>();
			controller2d.Move(Vector2.zero);

			if (useGravity)
				controller2d.SimpleMove(0f);

			Finish();
		}
	}
}

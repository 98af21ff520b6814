/*
 * Switches a CharacterController2D between colliding with no layers and colliding with every layer
 * by overwriting its whole layerMask. It runs once on entering the state, or every frame when
 * isEveryFrame is set. When no target object resolves, the mask is left as it was.
 */
namespace Clock.Actions
{
	using HutongGames.PlayMaker;
	using UnityEngine;
	using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

	[ActionCategory("Character 2d")]
	[Tooltip("Set ignore all collision for CharacterController2D")]
	public class Controller2dIgnoreAllCollision : FsmStateAction
	{
		[CheckForComponent(typeof(CharacterController2D))]
		[Tooltip("The GameObject to set.")]
		[RequiredField]
		public FsmOwnerDefault gameObject;

		[Tooltip("If it will ignore collision")]
		public bool ignoreAllCollision;

		public bool isEveryFrame;

		public override void Reset()
		{
			gameObject = null;
			ignoreAllCollision = true;
		}

		public override void OnEnter()
		{
			DoController2dIgnoreAllCollision();
			
			if (!isEveryFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate() 
		{
			DoController2dIgnoreAllCollision();
		}

		void DoController2dIgnoreAllCollision() 
		{
			var go = Fsm.GetOwnerDefaultTarget(gameObject);
			if (go == null)
				return;
			var controller2d = go.GetComponent<CharacterController2D> ();

			// 0 clears all 32 layer bits and ~0 sets all of them, so any per-layer settings made
			// earlier are replaced.
			if (ignoreAllCollision)
				controller2d.layerMask = 0;
			else
				controller2d.layerMask = ~0;
		}

	}
}

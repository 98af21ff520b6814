/*
 * Pushes a CharacterController2D by a movement vector, through its Move method or, when isJump is
 * set, through its Jump method. The vector can be read as units per second and scaled by the frame
 * time. It runs once on entering the state, or every frame when isEveryFrame is set.
 */
namespace Clock.Actions
{
	using HutongGames.PlayMaker;
	using UnityEngine;
	using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

	[ActionCategory("Character 2d")]
	[Tooltip("Moves a Game Object with a Character Controller 2D. See also Controller Simple Move. NOTE: It is recommended that you make only one call to Move or SimpleMove per frame.")]
	public class Controller2dMove : FsmStateAction
	{
		[RequiredField]
		[Tooltip("The GameObject to move.")]
		[CheckForComponent(typeof(CharacterController2D))]
		public FsmOwnerDefault gameObject;

		[RequiredField]
		[Tooltip("The movement vector.")]
		public FsmVector2 moveVector;

		[Tooltip("Repeat every frame while the state is active.")]
		public bool isEveryFrame;

		[Tooltip("True if need to treat this move as a jump.")]
		public bool isJump;

		[Tooltip("Movement vector is defined in units per second. Makes movement frame rate independent.")]
		public FsmBool perSecond;
		
		// cache for optimization
		GameObject previousGo;
		/// <summary>
		/// The controller is looked up again only when the resolved target object differs from
		/// previousGo, so a target that stays the same costs one GetComponent call.
		/// </summary>
		CharacterController2D controller2d;

		public override void Reset()
		{
			gameObject = null;
			moveVector = new FsmVector2 { UseVariable = true };
			perSecond = true;
			isEveryFrame = false;
			isJump = false;
		}

		public override void OnEnter()
		{
			DoController2dMove ();

			if (!isEveryFrame)
				Finish ();
		}

		public override void OnUpdate()
		{
			DoController2dMove ();
		}

		void DoController2dMove() {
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
				Vector2 move = moveVector.Value;

				if (perSecond.Value)
				{
					// At 0.02 s per frame, a vector of (5,0) becomes (0.1,0) for this frame.
					move *= Time.deltaTime;
				}

				if (isJump)
					controller2d.Jump (move);
				else
					controller2d.Move (move);
			}
		}
	}
}

/*
 * Moves a CharacterController2D one step per frame toward a target. The target can be another
 * object, an offset from that object, or a fixed world position. The action stops when the
 * character comes within finishDistance, and then it sends finishEvent. UpdateTargetPos resolves
 * the target and stores both a 2D velocity and a signed horizontal speed in fields.
 * DoController2dMoveTo then passes one of the two to the controller and tests the distance. Work
 * starts with the first OnUpdate.
 */
namespace Clock.Actions
{
	using HutongGames.PlayMaker;
	using UnityEngine;
	using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

	[ActionCategory("Character 2d")]
	[Tooltip("Moves a Game Object with a Character Controller 2D. See also Controller Simple Move. NOTE: It is recommended that you make only one call to Move or SimpleMove per frame.")]
	public class Controller2dMoveTo : FsmStateAction
	{
		[CheckForComponent(typeof(CharacterController2D))]
		[RequiredField]
		[Tooltip("The GameObject to move.")]
		public FsmOwnerDefault gameObject;

		[Tooltip("A target GameObject to move towards. Or use a world Target Position below.")]
		public FsmGameObject targetObject;

		[Tooltip("A world position if no Target Object. Otherwise used as a local offset from the Target Object.")]
		public FsmVector2 targetPosition;

		[Tooltip("Ignore any height difference in the target.")]
		public FsmBool useGravity;

		[Tooltip("The maximum movement speed. HINT: You can make this a variable to change it over time.")]
		public FsmFloat maxSpeed;

		[Tooltip("Distance at which the move is considered finished, and the Finish Event is sent.")]
		public FsmFloat finishDistance;

		[Tooltip("Event to send when the Finish Distance is reached.")]
		public FsmEvent finishEvent;
		
		// cache for optimization
		GameObject previousGo;
		/// <summary>
		/// These are filled by UpdateTargetPos each frame and read by DoController2dMoveTo right
		/// afterwards. movement is a 2D velocity, while movementSpeed holds only its horizontal
		/// part with its sign.
		/// </summary>
		Vector2 targetPos;
		Vector2 movement;
		float movementSpeed;
		CharacterController2D controller2d;
		

		public override void Reset()
		{
			gameObject = null;
			targetObject = null;
			useGravity = true;
			maxSpeed = 10;
			finishDistance = 0.05f;
			finishEvent = null;
		}

		public override void OnUpdate()
		{
			DoController2dMoveTo ();
		}
		
		void DoController2dMoveTo() {

			if (!UpdateTargetPos())
				return;
			

			// With useGravity set, the controller gets only the signed horizontal speed, so it
			// does not pursue a height difference to the target. Otherwise it gets the full 2D
			// velocity.
			if (useGravity.Value)
				controller2d.SimpleMove (movementSpeed);
			else
				controller2d.Move (movement);

			
			// test fintish distance
			
			float dist = ((Vector2)previousGo.transform.position - targetPos).magnitude;
			
			// Distance is measured from the object's position after this frame's move to the
			// target point worked out before the move.
			if (dist < finishDistance.Value)
			{
				Fsm.Event(finishEvent);
				Finish();
			}
		}

		public bool UpdateTargetPos()
		{
			var go = Fsm.GetOwnerDefaultTarget(gameObject);
			if (go == null)
				return false;
			
			if (go != previousGo)
			{
				controller2d = go.GetComponent<CharacterController2D>();
				previousGo = go;
			}
			
			var target = targetObject.Value;
			
			if (target == null && targetPosition.IsNone)
			{
				return false;
			}
			
			

			if (target != null)
			{
				// The offset passes through the target's transform, so the target's rotation and
				// scale apply. A target at (2,0) with no rotation or scaling and an offset of
				// (1,1) gives (3,1).
				targetPos = targetPosition.IsNone ? target.transform.position : target.transform.TransformPoint(targetPosition.Value);
			}
			else
			{
				// just use world position
				targetPos = targetPosition.Value;
				
			}



			// Velocities in units per second: a target 3 right and 4 up with maxSpeed 10 gives
			// (6,8) and movementSpeed +10. Within one frame's reach the speed drops so the body
			// stops on the target instead of passing it: 0.1 away in a 0.02 s frame gives 5.
			Vector2 toTarget = targetPos - (Vector2)go.transform.position;
			float reach = maxSpeed.Value * Time.deltaTime;
			movement = toTarget.normalized * (toTarget.magnitude < reach ? toTarget.magnitude / Time.deltaTime : maxSpeed.Value);
			movementSpeed = Mathf.Sign (toTarget.x) * (Mathf.Abs(toTarget.x) < reach ? Mathf.Abs(toTarget.x) / Time.deltaTime : maxSpeed.Value);

			return true;
		}
	}
}

/*
 * Reads the world position of a CharacterController2D's object and writes four edge points into
 * FSM variables. Top and bottom lie half the controller's height above and below that position,
 * and left and right lie one radius to either side. It runs once on entering the state and
 * finishes, or keeps refreshing every frame when isEveryFrame is set.
 */
namespace Clock.Actions
{
	using HutongGames.PlayMaker;
	using UnityEngine;
	using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

	[ActionCategory("Character 2d")]
	[Tooltip("Get the edge point of given character 2d")]
	public class Controller2dGetEdge : FsmStateAction
	{
		[RequiredField]
		[CheckForComponent(typeof(CharacterController2D))]
		[Tooltip("The point get from")]
		public FsmOwnerDefault gameObject;

		[UIHint(UIHint.Variable)]
		public FsmVector2 storeTop;
		[UIHint(UIHint.Variable)]
		public FsmVector2 storeBottom;
		[UIHint(UIHint.Variable)]
		public FsmVector2 storeLeft;
		[UIHint(UIHint.Variable)]
		public FsmVector2 storeRight;

		public bool isEveryFrame;

		public override void Reset()
		{
			gameObject = null;
			storeTop = null;
			storeBottom = null;
			isEveryFrame = false;
		}

		public override void OnEnter ()
		{
			DoController2dGetEdge ();

			if (!isEveryFrame)
				Finish ();
		}

		public override void OnUpdate ()
		{
			DoController2dGetEdge ();
		}

		void DoController2dGetEdge() 
		{
			var go = Fsm.GetOwnerDefaultTarget (gameObject);
			CharacterController2D controller = go.GetComponent<CharacterController2D> ();

			// With the object at (1,2) and a height of 4, top is (1,4) and bottom is (1,0). The
			// Vector3 sum is narrowed to a Vector2 by dropping z.
			storeTop.Value = controller.transform.position + Vector3.up * controller.height / 2;
			storeBottom.Value = controller.transform.position + Vector3.down * controller.height / 2;
			storeLeft.Value = controller.transform.position + Vector3.left * controller.radius;
			storeRight.Value = controller.transform.position + Vector3.right * controller.radius;
		}
	}
}

/*
 * Tests whether a CharacterController2D's body lies inside a target collider by probing four edge
 * points: top and bottom at half the height from the object's position, and left and right one
 * radius to each side. For each point it asks Physics2D for every collider overlapping it and
 * checks whether one belongs to the target object. The main result is true only when all four
 * points hit the target. The top and bottom hits are also stored on their own, while left and
 * right only feed the main result. It runs once on entering the state, or every frame when
 * isEveryFrame is set.
 */
namespace Clock.Actions
{
	using HutongGames.PlayMaker;
	using UnityEngine;
	using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

	[ActionCategory("Character 2d")]
	[Tooltip("Tests if a Character Controller 2D on a Game Object was touching the ground during the last move.")]
	public class Controller2dIsInTrigger : FsmStateAction
	{
		[CheckForComponent(typeof(CharacterController2D))]
		[Tooltip("The GameObject to check.")]
		[RequiredField]
		public FsmOwnerDefault gameObject;

		[CheckForComponent(typeof(Collider2D))]
		[Tooltip("GameObject of the target trigger")]
		[RequiredField]
		public FsmGameObject targetTrigger;

		[UIHint(UIHint.Variable)]
		[Tooltip("Store the result in a bool variable.")]
		public FsmBool storeResult;
		[UIHint(UIHint.Variable)]
		[Tooltip("Store the if the top of character is in collider2d.")]
		public FsmBool storeTopResult;
		[UIHint(UIHint.Variable)]
		[Tooltip("Store the if the bottom of character is in collider2d.")]
		public FsmBool storeBottomResult;

		public bool isEveryFrame;

		public override void Reset()
		{
			gameObject = null;
			targetTrigger = null;
			storeResult = null;
			storeTopResult = null;
			storeBottomResult = null;
			isEveryFrame = false;
		}

		public override void OnEnter()
		{

			DoCheck();
			
			if (!isEveryFrame)
				Finish();
		}

		public override void OnUpdate()
		{
			DoCheck ();
		}

		void DoCheck()
		{
			var go = Fsm.GetOwnerDefaultTarget(gameObject);
			var target = targetTrigger.Value;

			// With no character or no target, all three outputs are written as false, so values
			// from an earlier frame are not left standing.
			if (go == null || target == null)
			{
				storeResult.Value = false;
				storeTopResult.Value = false;
				storeBottomResult.Value = false;
				return;
			}
			
			var controller2d = go.GetComponent<CharacterController2D>();

			var top = controller2d.transform.position + Vector3.up * controller2d.height / 2;
			var bottom = controller2d.transform.position + Vector3.down * controller2d.height / 2;
			var left = controller2d.transform.position + Vector3.left * controller2d.radius;
			var right = controller2d.transform.position + Vector3.right * controller2d.radius;

			bool top_result = false;
			bool bottom_result = false;
			bool left_result = false;
			bool right_result = false;

            var topColliders = Physics2D.OverlapPointAll(top);

            // Matching is by GameObject, so any collider on the target object counts, and the loop
            // stops at the first match.
            for (int i = 0; i != topColliders.Length; ++i)
            {
				if (topColliders[i].gameObject == target)
				{
					top_result = true;
					break;
				}
			}

			Collider2D[] bottomColliders = Physics2D.OverlapPointAll(bottom);
			for (int i = 0; i != bottomColliders.Length; ++i)
			{
				if (bottomColliders[i].gameObject == target)
				{
					bottom_result = true;
					break;
				}
			}

			Collider2D[] leftColliders = Physics2D.OverlapPointAll(left);
			for (int i = 0; i != leftColliders.Length; ++i)
			{
				if (leftColliders[i].gameObject == target)
				{
					left_result = true;
					break;
				}
			}

			Collider2D[] rightColliders = Physics2D.OverlapPointAll(right);
			for (int i = 0; i != rightColliders.Length; ++i)
			{
				if (rightColliders[i].gameObject == target)
				{
					right_result = true;
					break;
				}
			}

			// A character that sticks partly out of the target, for example with its top outside,
			// gives false here even though the bottom result can still be true.
			storeResult.Value = top_result && bottom_result && left_result && right_result;
			storeTopResult.Value = top_result;
			storeBottomResult.Value = bottom_result;
		}
	}
}

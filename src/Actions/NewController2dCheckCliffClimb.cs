/*
 * Asks the cliff's CliffPoint which climb the character can make, given its controller and facing.
 * A full or half climb sets storeResult to true and sends the matching event. Any other result
 * stores false and sends nothing. When the cliff or the owner is missing, nothing is stored, so
 * storeResult keeps its previous value.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Clock.Actions
{
	[ActionCategory("Character 2d")]
	public class NewController2dCheckCliffClimb : FsmStateAction
	{
		[RequiredField]
		public FsmOwnerDefault gameObject;

		[UIHint(UIHint.Variable)]
		[RequiredField]
		public FsmGameObject cliffGameObject;

		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmFloat faceDirection;

		[UIHint(UIHint.Variable)]
		[ActionSection("Storage")]
		public FsmBool storeResult;

		[ActionSection("Result")]
		public FsmEvent halfClimbEvent;
		public FsmEvent fullClimbEvent;
		
		public bool isEveryFrame;

		public override void Reset()
		{
			gameObject = null;
			cliffGameObject = null;
			faceDirection = null;
			storeResult = null;
			isEveryFrame = false;
		}

		public override void OnEnter()
		{
			CheckCliffClimb();
			
			if (!isEveryFrame) {
				Finish();
			}
		}
		
		public override void OnUpdate()
		{
			CheckCliffClimb();
		}
		
		private void CheckCliffClimb()
		{
			GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);

			if (cliffGameObject.Value == null || go == null)
			{
				return;
			}

			CliffPoint cliffPoint = cliffGameObject.Value.GetComponent<CliffPoint>();


			CliffPoint.ClimbType climbType;

			// The classification is delegated to CliffPoint.EvaluateClimb; this action only routes
			// its result.
			climbType = cliffPoint.EvaluateClimb(go.GetComponent<CharacterController2DNew>(), faceDirection.Value);

			if (climbType == CliffPoint.ClimbType.Full)
			{
				storeResult.Value = true;
				Fsm.Event(fullClimbEvent);

			}
			else if (climbType == CliffPoint.ClimbType.Half)
			{
				storeResult.Value = true;
				Fsm.Event(halfClimbEvent);
			}
			else
			{
				// No event is sent here, so the state stays put and, with isEveryFrame set, checks
				// again next frame.
				storeResult.Value = false;
			}
		}
	}
}

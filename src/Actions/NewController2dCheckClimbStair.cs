/*
 * Detects a request to climb a given ladder: the up axis or the jump input must be active while
 * the character's position lies inside one of the ladder's colliders. A match stores true and
 * sends sendEvent. Every other path stores false. Reset turns per-frame checking on.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Clock.Actions
{
	[ActionCategory("Character 2d")]
	public class NewController2dCheckClimbStair : FsmStateAction
	{
		[RequiredField]
		public FsmOwnerDefault gameObject;
		
		[UIHint(UIHint.Variable)]
		[RequiredField]
		public FsmGameObject ladderGO;
		
		[UIHint(UIHint.Variable)]
		[RequiredField]
		public FsmFloat vertAxis;

		[UIHint(UIHint.Variable)]
		[RequiredField]
		public FsmBool jumpInput;
		
		[UIHint(UIHint.Variable)]
		[ActionSection("Storage")]
		public FsmBool storeResult;
		
		[ActionSection("Result")]
		public FsmEvent sendEvent;
		
		public bool isEveryFrame;
		
		public override void Reset()
		{
			gameObject = null;
			ladderGO = null;
			vertAxis = null;
			storeResult = null;
			sendEvent = null;
			isEveryFrame = true;
		}
		
		public override void OnEnter()
		{
			CheckClimbStair();
			
			if (!isEveryFrame) {
				Finish();
			}
		}
		
		public override void OnUpdate()
		{
			CheckClimbStair();
		}
		
		private void CheckClimbStair()
		{
			GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);

			if (vertAxis.Value > 0f || jumpInput.Value)
			{
				if (ladderGO.Value != null && go != null)
				{
					
					// Tests only the single point at the transform position, so the character's
					// pivot must be inside the ladder collider.
					Collider2D[] cols = Physics2D.OverlapPointAll(go.transform.position);
					
					foreach (Collider2D col in cols)
					{
						// Matching is by GameObject, so any collider on the ladder object counts,
						// and the first match ends the search.
						if (col.gameObject == ladderGO.Value)
						{
							storeResult.Value = true;
							Fsm.Event(sendEvent);
							return;
						}
					}
				}
			}


			storeResult.Value = false;
			return;
		}
	}
}

/*
 * Asks a CliffPoint on the target object whether the character's CharacterController2D counts as a
 * half cliff for it. It stores the answer and sends sendEvent when the answer is true. It runs
 * once on entering the state, or every frame when isEveryFrame is set, so the event can fire on
 * each frame the answer stays true.
 */
namespace Clock.Actions
{
	using HutongGames.PlayMaker;
	using UnityEngine;
	using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

	[ActionCategory("Clock")]
	public class DownIsHalfHeight : FsmStateAction
	{
		[RequiredField]
		[CheckForComponent(typeof(CharacterController2D))]
		[Tooltip("GameObject which has CharacterController2D")]
		public FsmOwnerDefault gameObject;

		[Tooltip("GameObject which has CliffPoint component")]
		[RequiredField]
		[CheckForComponent(typeof(CliffPoint))]
		public FsmGameObject targetGameObject;

        public FsmEvent sendEvent;
        
		[UIHint(UIHint.Variable)]
		public FsmBool storeResult;

		public bool isEveryFrame;

		public override void Reset()
		{
			gameObject = null;
			targetGameObject = new FsmGameObject { UseVariable = true };
            sendEvent = null;
			storeResult = null;
			isEveryFrame = false;
		}

		public override void OnEnter()
		{
			DoCheckDownIsHalfHeight();
			
			if (!isEveryFrame)
			{
				Finish();
			}
		}
		
		public override void OnUpdate()
		{
			DoCheckDownIsHalfHeight();
		}

		void DoCheckDownIsHalfHeight()
		{
			var go = Fsm.GetOwnerDefaultTarget(gameObject);
			var character = go.GetComponent<CharacterController2D>();

			if (targetGameObject.Value != null)
			{
				var cliffPoint = targetGameObject.Value.GetComponent<CliffPoint>();
				if (cliffPoint != null)
				{
					storeResult.Value = cliffPoint.IsHalfCliff(character);
                    if (storeResult.Value)
                    {
                        Fsm.Event(sendEvent);
                    }
					return;
				}
			}

			// This is reached when the target is unset or has no CliffPoint. The result is then
			// false and no event is sent.
			storeResult.Value = false;
			
		}
	}
}

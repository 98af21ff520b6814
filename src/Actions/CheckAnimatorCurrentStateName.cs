/*
 * Maps the Animator's current state on one layer to an integer. compareTo and intResult form
 * paired rows, and the first row whose name matches writes its number into intVariable. It runs
 * once, or every frame with isEveryFrame.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Clock.Actions
{
	[ActionCategory("Clock")]
	[Tooltip("Check animator current state name, and store result into a int variable")]
	public class CheckAnimatorCurrentStateName : FsmStateAction
	{
		[RequiredField]
		[Tooltip("Game object which has animator component")]
		public FsmOwnerDefault gameObject;
		[Tooltip("Target layer's index")]
		[RequiredField]
		public FsmInt layerIndex;
		[RequiredField]
		[UIHint(UIHint.Variable)]
		[Tooltip("Int variable to store result")]
		public FsmInt intVariable;

		[CompoundArray("String Switches", "Compare String", "Int result")]
		public FsmString[] compareTo;
		/// <summary>
		/// Paired with compareTo by index, so it must hold at least as many entries.
		/// </summary>
		public FsmInt[] intResult;

		public bool isEveryFrame;


		public override void Reset()
		{
			gameObject = null;
			intVariable = null;
			layerIndex = null;
			compareTo = new FsmString[1];
			intResult = new FsmInt[1];
		}

		public override void OnEnter()
		{
			DoCheckAnimatorCurrentStateName();

			if (!isEveryFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			DoCheckAnimatorCurrentStateName();
		}

		void DoCheckAnimatorCurrentStateName()
		{
			GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
			Animator animator = null;
			if (go != null)
			{
				animator = go.GetComponent<Animator>();
			}
			if (animator != null)
			{
				AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(layerIndex.Value);
				for (int i = 0; i < compareTo.Length; ++i)
				{
					// IsName accepts either the state's short name or its layer-qualified path.
					// When no row matches, or there is no Animator, intVariable keeps its previous
					// value.
					if (stateInfo.IsName(compareTo[i].Value))
					{
						intVariable.Value = intResult[i].Value;
						break;
					}
				}
			}
		}

	}
}

/*
 * One-shot action that writes a sorting layer and order to a CharacterRenderer, then calls its
 * ApplyChanges once both values are set.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Clock.Actions
{
	[ActionCategory("Clock")]
	public class ChangeCharacterOrder : FsmStateAction
	{
		[CheckForComponent(typeof(CharacterRenderer))]
		[RequiredField]
		public FsmOwnerDefault gameObject;
		public FsmString sortingLayerName;
		public FsmInt sortingOrder;

		public override void Reset()
		{
			gameObject = null;
			// UseVariable marks the field as None by default, so the IsNone check below keeps the
			// renderer's current layer unless a name is given.
			sortingLayerName = new FsmString() { UseVariable = true };
			sortingOrder = 0;
		}

		public override void OnEnter()
		{
			GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
			CharacterRenderer characterRenderer = go.GetComponent<CharacterRenderer>();

			if (!sortingLayerName.IsNone)
				characterRenderer.sortingLayerName = sortingLayerName.Value;
			characterRenderer.sortingOrder = sortingOrder.Value;
			characterRenderer.ApplyChanges();

			Finish();
		}
	}
}

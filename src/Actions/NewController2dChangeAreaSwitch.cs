/*
 * Sends one event chosen by the type of the AreaEntrance on the entrance object. Background
 * entrances send backgroundEvent, and left or right entrances share leftOrRightEvent. Any other
 * type sends nothing. The action then finishes at once.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Clock.Actions
{
	[ActionCategory("Character 2d")]
	public class NewController2dChangeAreaSwitch : FsmStateAction
	{
		[RequiredField]
		public FsmOwnerDefault gameObject;

		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmGameObject entranceGO;

		public FsmEvent backgroundEvent;
		public FsmEvent leftOrRightEvent;

		public override void Reset()
		{
			gameObject = null;
			entranceGO = null;
			backgroundEvent = null;
			leftOrRightEvent = null;
		}
		
		public override void OnEnter()
		{
			AreaEntrance entrance = entranceGO.Value.GetComponent<AreaEntrance>();

			switch (entrance.type)
			{
			case AreaEntrance.EntranceType.Background:
				Fsm.Event(backgroundEvent);
				break;
			case AreaEntrance.EntranceType.Left:
			case AreaEntrance.EntranceType.Right:
				Fsm.Event(leftOrRightEvent);
				break;
			}

			Finish();
		}
	}
}

/*
 * Decides when the character may pass an entrance: it reads the AreaEntrance on areaGO and, once
 * that entrance's conditions hold, sends finishEvent and finishes; by default it rechecks on each
 * update.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Clock.Actions
{
	[ActionCategory("Clock")]
	public class NewController2dEnterArea : FsmStateAction
	{
		[UIHint(UIHint.Variable)]
		[RequiredField]
		public FsmGameObject areaGO;

		[UIHint(UIHint.Variable)]
		[RequiredField]
		public FsmGameObject blockableGO;

		[RequiredField]
		public FsmString buttonName;

		[ActionSection("Event")]
		public FsmEvent finishEvent;

		public bool isEveryFrame;

		public override void Reset()
		{
			areaGO = null;
			blockableGO = null;
			buttonName = null;
			finishEvent = null;
			isEveryFrame = true;
		}

		public override void OnEnter()
		{
			this.DoEnterArea();

			if (!this.isEveryFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			this.DoEnterArea();
		}

		private void DoEnterArea()
		{
			AreaEntrance er = null;
			if (areaGO.Value != null)
			{
				er = areaGO.Value.GetComponent<AreaEntrance>();
			}

			if (er != null)
			{
				bool isFinished = false;
				switch (er.type)
				{
				case AreaEntrance.EntranceType.Background:
                    // GetButtonDown is true only in the frame the button goes down, so a
                    // background entrance also needs an empty blockableGO in that same frame.
                    bool isButtonPressed = Input.GetButtonDown(buttonName.Value);
					isFinished = isButtonPressed && blockableGO.Value == null;
					break;

				case AreaEntrance.EntranceType.Left:
				case AreaEntrance.EntranceType.Right:
					// Side entrances need no button, only an empty blockableGO; any other entrance
					// type never finishes.
					isFinished = blockableGO.Value == null;
					break;
				}

				if (isFinished)
				{
					Fsm.Event(finishEvent);
					Finish();
				}
			}
		}
	}
}

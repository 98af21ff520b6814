/*
 * Waits fadeTime seconds after state entry, timed by adding up deltaTime in each update, then
 * sends finishedEvent and finishes.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Clock.Actions
{
	[ActionCategory("Clock")]
	[Tooltip("[Deprecated] Make a scene object turn from color to grayscale")]
	public class ColorfulFadeOut : FsmStateAction
	{
		[RequiredField]
		[Tooltip("Target game object to turn grayscale")]
		public FsmOwnerDefault gameObject;
		[RequiredField]
		[Tooltip("Duration of fading")]
		[HasFloatSlider(0f, 1f)]
		public FsmFloat fadeTime;
		[Tooltip("Event to send if finished")]
		public FsmEvent finishedEvent;


		private float playedTime;

		public override void Reset()
		{
			gameObject = null;
			fadeTime = 0.5f;
			finishedEvent = null;
		}

		public override void OnEnter()
		{
			playedTime = 0;
		}

		public override void OnUpdate()
		{
			// The comparison comes before the increment, so the event arrives one update after the
			// summed time first reaches fadeTime; a fadeTime of 0 fires on the first update.
			if (playedTime >= fadeTime.Value)
			{
				Fsm.Event(finishedEvent);
				Finish();
			}
			playedTime += Time.deltaTime;
		}
    }
}

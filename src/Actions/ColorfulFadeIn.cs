/*
 * Acts as a timer: it counts elapsed time from state entry and, once the total reaches fadeTime,
 * sends finishedEvent and finishes.
 */
using UnityEngine;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Clock.Actions
{
	[ActionCategory("Clock")]
	[Tooltip("[Deprecated] Make a scene object turn from grayscale to color")]
	public class ColorfulFadeIn : FsmStateAction
	{
		[Tooltip("Target game object to turn colorful")]
		[RequiredField]
		public FsmOwnerDefault gameObject;
		[RequiredField]
		[HasFloatSlider(0f, 1f)]
		[Tooltip("Duration of fading")]
		public FsmFloat fadeTime;
		[Tooltip("Event to send if finished")]
		public FsmEvent finishedEvent;


		protected static Dictionary<GameObject, int> recordLayer;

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
			// The check comes before adding deltaTime, so with fadeTime 0.5 at a steady 60 frames
			// per second the event goes out on about the 31st update. A fadeTime of 0 fires on the
			// first update.
			if (playedTime >= fadeTime.Value)
			{
				Fsm.Event(finishedEvent);
				Finish();
			}
			playedTime += Time.deltaTime;
		}

		public static int GetOriginLayer(GameObject key)
		{
			return -1;
		}
	}
}

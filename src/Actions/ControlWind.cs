/*
 * Switches every active WindEnvironment on or off by setting windScale to 0 when isStop is true
 * and to 1 otherwise. With isEveryFrame it repeats the search each frame, so it follows changes to
 * isStop.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Clock.Actions
{
	[ActionCategory("Clock")]
	[Tooltip("Control wind")]
	public class ControlWind : FsmStateAction
	{
		[RequiredField]
		[Tooltip("True if you want to make wind stop")]
		public FsmBool isStop;
		public bool isEveryFrame;


		public override void Reset()
		{
			isStop = true;
			isEveryFrame = false;
		}

		public override void OnEnter()
		{
			DoControlWind();

			if (!isEveryFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			DoControlWind();
		}

		void DoControlWind()
		{
			WindEnvironment[] winds = Object.FindObjectsOfType<WindEnvironment>();
			for (int i = 0; i < winds.Length; i++)
			{
				winds[i].windScale = isStop.Value ? 0 : 1;
			}
		}

	}
}

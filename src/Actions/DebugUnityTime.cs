/*
 * On entering the state, logs the optional tag, then the output of FsmTime.DebugLog, then Unity's
 * Time.time in seconds since startup, and finishes at once.
 */
namespace Clock.Actions
{
	using HutongGames.PlayMaker;
	using UnityEngine;
	using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

	[ActionCategory(ActionCategory.Debug)]
	[Tooltip("Logs the value of time in the PlayMaker Log Window.")]
	public class DebugUnityTime : FsmStateAction
	{
		public FsmString tag;
		
		public override void Reset()
		{
		}

		public override void OnEnter()
		{
            if (!tag.IsNone)
            {
                Debug.Log(tag.Value);
            }

			FsmTime.DebugLog();

            Debug.Log("UnityTime: " + Time.time);

			Finish();
		}
	}
}

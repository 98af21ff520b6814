/*
 * Copies Configuration.firstLevelName into a string variable and finishes in the same frame.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Clock.Actions
{
	[ActionCategory("Clock")]
	public class ConfigGetFirstLevelName : FsmStateAction
	{
		[UIHint(UIHint.Variable)]
		public FsmString storeLevelName;

		public override void Reset()
		{
			storeLevelName = null;
		}

		public override void OnEnter()
		{
			storeLevelName.Value = Configuration.firstLevelName;
			Finish();
		}
	}
}

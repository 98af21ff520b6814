/*
 * Moves a color variable a fixed fraction tValue of the way toward a target color, either once or
 * every frame.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Clock.Actions
{
	[ActionCategory("Clock")]
	[Tooltip("Lerp a color")]
	public class ColorLerpTo : FsmStateAction
	{
		[RequiredField]
		[UIHint(UIHint.Variable)]
		[Tooltip("Color variable")]
		public FsmColor colorVariable;
		[RequiredField]
		[Tooltip("Color lerp to")]
		public FsmColor lerpTo;
		[RequiredField][Tooltip("Speed of lerping")][HasFloatSlider(0, 1)]
		public float tValue;
		public bool isEveryFrame;

		public override void Reset()
		{
			colorVariable = null;
			lerpTo = null;
			tValue = 0.5f;
			isEveryFrame = false;
		}

		public override void OnEnter()
		{
			DoColorLerpTo();

			if (!isEveryFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			DoColorLerpTo();
		}

		void DoColorLerpTo()
		{
			// The result feeds the next call, so every-frame use approaches the target in a
			// frame-rate-dependent way. With tValue 0.5, a channel going from 0 toward 1 becomes
			// 0.5, 0.75, 0.875.
			colorVariable.Value = Color.Lerp(colorVariable.Value, lerpTo.Value, tValue);
		}
	}
}

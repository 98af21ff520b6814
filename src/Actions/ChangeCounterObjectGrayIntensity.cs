/*
 * Starts a gradual change of a CounterObject's gray intensity toward a target value at a given
 * speed, then finishes at once. The CounterObject itself carries out the change over time.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Clock.Actions
{
	[ActionCategory("Clock")]
	[Tooltip("Change target scene object's gray intensity")]
	public class ChangeCounterObjectGrayIntensity : FsmStateAction
	{
		[Tooltip("Target game object, choose either sceneObject or activateArea to assign")]
		[CheckForComponent(typeof(CounterObject))]
		public FsmGameObject gameObject;
		[Tooltip("Change gray intensity to")]
		[HasFloatSlider(0, 1)]
		[RequiredField]
		public FsmFloat grayIntensity;
		[Tooltip("Changing speed (normalized percent per second)")]
		[RequiredField]
		public FsmFloat speed;

		public override void Reset()
		{
			gameObject = null;
			grayIntensity = 0.5f;
			speed = 1.0f;
		}

		public override void OnEnter()
		{
			GameObject target = gameObject.Value;
			// A missing target, or a target without a CounterObject, is skipped silently, and the
			// action still finishes.
			if (target != null)
			{
				CounterObject counter = target.GetComponent<CounterObject>();
				if (counter != null)
				{
					counter.LinearChangeGrayIntensityTo(grayIntensity.Value, speed.Value);
				}
			}
			Finish();
		}
	}
}

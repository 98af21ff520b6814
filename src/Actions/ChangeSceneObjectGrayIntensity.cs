/*
 * Sets the gray intensity of SceneObject components, either on the target alone or on it and its
 * active descendants. A positive speed hands each SceneObject a gradual change, while zero or a
 * negative speed applies the value at once. Either way the action finishes on entry.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Clock.Actions
{
	[ActionCategory("Clock")]
	[Tooltip("Change target scene object's gray intensity")]
	public class ChangeSceneObjectGrayIntensity : FsmStateAction
	{
		[Tooltip("Target game object, choose either sceneObject or activateArea to assign")]
		public FsmGameObject gameObject;
		[Tooltip("Change gray intensity to")]
		[HasFloatSlider(0, 1)]
		[RequiredField]
		public FsmFloat grayIntensity;
		[Tooltip("Changing speed (normalized percent per second)")]
		[RequiredField]
		public FsmFloat speed;
		public bool isRecursively;

		public override void Reset()
		{
			gameObject = null;
			grayIntensity = 0.5f;
			speed = 1.0f;
			isRecursively = true;
		}

		public override void OnEnter()
		{
			GameObject target = gameObject.Value;
			if (target != null)
			{
				// Speed picks the mode: for example, speed 0.5 goes through
				// LinearChangeGrayIntensityTo, and speed 0 goes through
				// InstantChangeGrayIntensityTo.
				if (speed.Value > 0)
				{
					if (isRecursively)
					{
						// GetComponentsInChildren includes the target's own SceneObject, so
						// recursive mode also covers the target itself.
						SceneObject[] so = target.GetComponentsInChildren<SceneObject>();
						for (int i = 0; i < so.Length; ++i)
						{
							so[i].LinearChangeGrayIntensityTo(grayIntensity.Value, speed.Value);
						}
					}
					else
					{
						SceneObject so = target.GetComponent<SceneObject>();
						if (so != null)
						{
							so.LinearChangeGrayIntensityTo(grayIntensity.Value, speed.Value);
						}
					}
				}
				else
				{
					if (isRecursively)
					{
						SceneObject[] so = target.GetComponentsInChildren<SceneObject>();
						for (int i = 0; i < so.Length; ++i)
						{
							so[i].InstantChangeGrayIntensityTo(grayIntensity.Value);
						}
					}
					else
					{
						SceneObject so = target.GetComponent<SceneObject>();
						if (so)
						{
							so.InstantChangeGrayIntensityTo(grayIntensity.Value);
						}
					}
				}
			}
			Finish();
		}
	}
}

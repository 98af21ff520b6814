/*
 * Removes grayscale everywhere at once. Every active CameraEffect gets grayscale 0, and
 * SceneObjects on the Interaction Objects or NPC layers drop to zero gray intensity instantly.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Clock.Actions
{
	[ActionCategory("Clock")]
	[Tooltip("Instantly change all gray object to colorful")]
	public class ChangeWorldColorful : FsmStateAction
	{
		public override void OnEnter()
		{
			CameraEffect[] camEffs = Object.FindObjectsOfType<CameraEffect>();
			for (int i = 0; i < camEffs.Length; ++i)
				camEffs[i].grayscale = 0;

			// SceneObjects on other layers keep their current gray intensity.
			SceneObject[] sos = Object.FindObjectsOfType<SceneObject>();
			for (int i = 0; i < sos.Length; ++i)
				if (sos[i].gameObject.layer == LayerMask.NameToLayer("Interaction Objects")
				    || sos[i].gameObject.layer == LayerMask.NameToLayer("NPC"))
					sos[i].InstantChangeGrayIntensityTo(0);

			Finish();
		}
	}
}

/*
 * Configures and starts a blink on a SceneObjectColorProxy on the target, adding the proxy if it
 * is absent. The action then finishes at once, while the proxy runs the blink for the given time.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Clock.Actions
{
	[ActionCategory("Clock")]
	public class ColorBlink : FsmStateAction
	{
		public FsmOwnerDefault gameObject;
		public FsmGameObject[] outerList;
		[HasFloatSlider(0, 1)]
		public FsmFloat grayIntensity;
		[HasFloatSlider(0, 1)]
		public FsmFloat rgbOffset;
		public FsmFloat time;
		public bool isRecursion;
        
        public override void Reset()
        {
            grayIntensity = 0.5f;
            rgbOffset = 0.3f;
            time = 1.0f;
            isRecursion = true;
        }

        public override void OnEnter()
        {
			GameObject target = Fsm.GetOwnerDefaultTarget(gameObject);
			if (target != null)
			{
				SceneObjectColorProxy proxy = target.GetComponent<SceneObjectColorProxy>();
				if (proxy == null)
				{
					proxy = target.AddComponent<SceneObjectColorProxy>();
				}
				// The list is rebuilt on each entry, so SceneObjects from a previous run don't
				// linger. Outer entries that are null or lack a SceneObject are dropped.
				proxy.outerList.Clear();
				foreach (FsmGameObject item in outerList)
					if (item.Value != null && item.Value.GetComponent<SceneObject>() != null)
					{
						proxy.outerList.Add(item.Value.GetComponent<SceneObject>());
					}
				proxy.isRecursion = isRecursion;
				proxy.blinkGrayIntensity = grayIntensity.Value;
				proxy.blinkRGBOffset = rgbOffset.Value;
				proxy.StartBlink(time.Value);
			}
			Finish();
        }
	}
}

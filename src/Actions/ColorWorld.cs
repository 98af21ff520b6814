/*
 * Drives a GrayscaleMasked effect on a camera. Entry centers the mask on endPosition's viewport
 * point and sets its scale to 10. Each frame the scale then shrinks by speed per second, and when
 * it reaches 0, finishEvent is sent and the action finishes.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Clock.Actions
{
	[ActionCategory("Clock")]
	[Tooltip("Make world turn to gray from position")]
	public class ColorWorld : FsmStateAction
	{
		[Tooltip("Camera which contain GrayscaleMask effect")]
		[RequiredField]
		[CheckForComponent(typeof(Camera), typeof(GrayscaleMasked))]
		public FsmOwnerDefault gameObject;
		[RequiredField]
		[Tooltip("Position of the gray effect end to.")]
		public Transform endPosition;
		[Tooltip("Speed of coloring")]
		public float speed = 2f;
		[UnityEngine.Tooltip("Event to send when the world is in gray.")]
		public FsmEvent finishEvent;

		private const float startScale = 10f;
		private GrayscaleMasked targetEffect;


		public override void Reset()
		{
			endPosition = null;
			finishEvent = null;
		}

		public override void OnEnter()
		{
			// Init
			GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
			Camera cam = go.GetComponent<Camera>();
			targetEffect = go.GetComponent<GrayscaleMasked>();
			Vector3 viewPos = cam.WorldToViewportPoint(endPosition.position);
			targetEffect.center = viewPos;
			targetEffect.scale = startScale;
		}

		/// <summary>
		/// Relies on OnEnter having cached targetEffect. With the default speed 2, a scale of 10
		/// reaches 0 after about 5 seconds.
		/// </summary>
		public override void OnUpdate()
		{
			// Update
			targetEffect.scale -= speed * Time.deltaTime;
			if (targetEffect.scale <= 0f)
			{
				targetEffect.scale = 0f;
				Fsm.Event(finishEvent);
				Finish();
			}
		}
	}
}

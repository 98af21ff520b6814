/*
 * Drives a grayscale mask effect on a camera: on entry it centres the effect at the viewport
 * position of startPosition and sets its scale to zero, then grows the scale each frame until it
 * passes endScale, when it sends finishEvent and finishes.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Clock.Actions
{
    [ActionCategory("Clock")]
    [Tooltip("Make world turn to gray from position")]
    public class GrayWorld : FsmStateAction
    {
        [RequiredField]
        [Tooltip("Camera which contain GrayscaleMask effect")]
        [CheckForComponent(typeof(Camera), typeof(GrayscaleMasked))]
        public FsmOwnerDefault gameObject;

        [RequiredField]
        [Tooltip("Position of the gray effect start from.")]
        public Transform startPosition;

        [Tooltip("Speed of coloring")]
        public float speed = 2f;

        [UnityEngine.Tooltip("Event to send when the world is in gray.")]
        public FsmEvent finishEvent;

        private GrayscaleMasked targetEffect;

        const float endScale = 10f;

        public override void Reset()
        {
            startPosition = null;
            finishEvent = null;
        }

        public override void OnEnter()
        {
            var target = Fsm.GetOwnerDefaultTarget(gameObject);

            var camera = target.GetComponent<Camera>();
            targetEffect = target.GetComponent<GrayscaleMasked>();

            // WorldToViewportPoint maps the world point to viewport coordinates, where 0 to 1
            // spans the camera view.
            targetEffect.center = camera.WorldToViewportPoint(startPosition.position);

            targetEffect.scale = 0;
        }

        public override void OnUpdate()
        {
            // Growth is per second: with speed 2 the scale crosses 10 after just over 5 seconds.
            targetEffect.scale += speed * Time.deltaTime;

            if(targetEffect.scale > endScale)
            {
                Fsm.Event(finishEvent);
                Finish();
            }
        }
    }

}

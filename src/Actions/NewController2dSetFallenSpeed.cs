/*
 * Writes a fall speed into the controller's fallenSpeed, on entry and by default on each update,
 * after clamping the horizontal part to maxHorizontalSpeed; only the vertical component reaches
 * the controller.
 */
using System.Linq;
using HutongGames.PlayMaker;
using UnityEngine;

namespace Clock.Actions
{
    [ActionCategory("Character 2d")]
    public class NewController2dSetFallenSpeed : FsmStateAction
    {
        [CheckForComponent(typeof(CharacterController2DNew))]
        [RequiredField]
        public FsmOwnerDefault gameObject;

        public FsmVector2 fallenSpeed;
        public FsmFloat maxHorizontalSpeed;
        public bool isUsingMotion;
        public bool isEveryFrame;

        public override void Reset()
        {
            gameObject = null;
            fallenSpeed = null;
            maxHorizontalSpeed = 2f;
            isUsingMotion = false;
            isEveryFrame = true;
        }

        public override void OnEnter()
        {
            this.DoSetFallenSpeed();
            
            if (!this.isEveryFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            this.DoSetFallenSpeed();
        }

        private void DoSetFallenSpeed()
        {
            // Frames with a zero deltaTime, such as when time is paused, are skipped, which also
            // keeps the division below from dividing by zero.
            if (Time.deltaTime != 0)
            {
                var c = Fsm.GetOwnerDefaultTarget(gameObject).GetComponent<CharacterController2DNew>();
                var fs = fallenSpeed.Value;
                fs.x = Mathf.Sign(fs.x) * Mathf.Min(Mathf.Abs(fs.x), Mathf.Abs(maxHorizontalSpeed.Value));
                if (isUsingMotion)
                {
                    // With isUsingMotion set, the value is a per-frame motion turned into a
                    // per-second speed: a y of -0.1 at a deltaTime of 0.02 becomes -5.
                    fs /= Time.deltaTime;
                }
                c.fallenSpeed = fs.y;
            }
        }
    }
}

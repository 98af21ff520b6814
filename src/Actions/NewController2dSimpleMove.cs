/*
 * Drives the controller's SimpleMove with a speed, on entry and by default on each update,
 * optionally turning a per-frame motion into a speed and switching on the controller's collision
 * checking for that call.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace Clock.Actions
{
    [ActionCategory("Character 2d")]
    public class NewController2dSimpleMove : FsmStateAction
    {
        [CheckForComponent(typeof(CharacterController2DNew))]
        [RequiredField]
        public FsmOwnerDefault gameObject;

        public FsmVector2 speed;
        public bool isUsingMotion;
        public bool isChecking;
        public bool isEveryFrame;

        public override void Reset()
        {
            gameObject = null;
            speed = null;
            isUsingMotion = false;
            isChecking = false;
            isEveryFrame = true;
        }

        public override void OnEnter()
        {
            this.DoSimpleMove();
            
            if (!this.isEveryFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            this.DoSimpleMove();
        }

        private void DoSimpleMove()
        {
            if (Time.deltaTime != 0)
            {
                var c = Fsm.GetOwnerDefaultTarget(gameObject).GetComponent<CharacterController2DNew>();
                var s = speed.Value;
                if (isUsingMotion)
                {
                    // A motion of (0.1, 0) at a deltaTime of 0.02 becomes a speed of (5, 0).
                    s /= Time.deltaTime;
                }
                if (isChecking)
                {
                    c.isCheckingCollision = true;
                }
                
                c.SimpleMove(s);
                
                // The flag is cleared after every call, so checking stays on only during this
                // SimpleMove, and a true value set elsewhere is cleared as well.
                c.isCheckingCollision = false;
            }
        }
    }
}

/*
 * Moves the owner's controller by the motion vector through its Move method, on entry and, by
 * default, on every update.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace Clock.Actions
{
    [ActionCategory("Character 2d")]
    public class NewController2dMove : FsmStateAction
    {
        [CheckForComponent(typeof(CharacterController2DNew))]
        [RequiredField]
        public FsmOwnerDefault gameObject;

        public FsmVector2 motion;
        public bool isInSeconds;
        public bool isEveryFrame;

        public override void Reset()
        {
            gameObject = null;
            motion = null;
            isInSeconds = false;
            isEveryFrame = true;
        }

        public override void OnEnter()
        {
            this.DoMove();

            if (!this.isEveryFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            this.DoMove();
        }

        private void DoMove()
        {
            // The owner must carry a CharacterController2DNew; nothing here checks for null.
            var c = Fsm.GetOwnerDefaultTarget(gameObject).GetComponent<CharacterController2DNew>();
            var mo = motion.Value;
            if (isInSeconds)
            {
                // With isInSeconds set, the vector is a per-second speed: (2, 0) at a deltaTime of
                // 0.02 moves (0.04, 0) that frame.
                mo *= Time.deltaTime;
            }
            c.Move(mo);
        }
    }
}

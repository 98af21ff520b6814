/*
 * Turns the owner to face a target by flipping the sign of its local x scale and keeping
 * faceDirection equal to that sign; a target with a CounterObject is aimed at through its
 * recoverCenter x instead of its position.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Clock.Actions
{
    [ActionCategory("Character 2d")]
    public class NewController2dFaceTarget : FsmStateAction
    {
        [RequiredField]
        public FsmOwnerDefault player;

		[UIHint(UIHint.Variable)]
		[RequiredField]
        public FsmGameObject targetGO;

		[UIHint(UIHint.Variable)]
		[RequiredField]
        public FsmFloat faceDirection;

        [ActionSection("Optional")]
        public bool isEveryFrame;

        public override void Reset()
        {
            player = null;
            targetGO = null;
            faceDirection = null;
            isEveryFrame = false;
        }

        public override void OnEnter()
        {
            this.FaceTarget();

            if (!this.isEveryFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            this.FaceTarget();
        }

        private void FaceTarget()
        {
            var goc = Fsm.GetOwnerDefaultTarget(player);
            if (goc == null || targetGO.Value == null)
            {
                return;
            }
            var co = targetGO.Value.GetComponent<CounterObject>();

            float rx = targetGO.Value.transform.position.x;
            if (co != null)
            {
                rx = co.recoverCenter.x;
            }

            var diff = rx - goc.transform.position.x;

            // A negative product means the target lies on the other side: faceDirection 1, target
            // x 2 and owner x 5 give diff -3, so scale x 1 becomes -1 and faceDirection becomes
            // -1; a zero diff never flips.
            if (diff * faceDirection.Value < 0f)
            {
                var ls = goc.transform.localScale;
                ls.x *= -1;
                goc.transform.localScale = ls;
                faceDirection.Value = Mathf.Sign(ls.x);
            }
        }
    }
}

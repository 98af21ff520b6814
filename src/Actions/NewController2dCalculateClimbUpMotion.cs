/*
 * Produces a per-frame motion that shifts where the ClimbStairUp clip leaves a character so that
 * it ends standing on a ladder top, spread over one period of that clip. Each update writes one
 * slice of the gap into storeMotion. Once the gap is used up, the exact difference to the target
 * is written, finishedEvent is sent and the action finishes.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace Clock.Actions
{
    [ActionCategory("Character 2d")]
    public class NewController2dCalculateClimbUpMotion : FsmStateAction
    {
        [RequiredField]
        public FsmOwnerDefault gameObject;
        [RequiredField]
        [UIHint(UIHint.Variable)]
        public FsmGameObject ladderTopGO;
        [RequiredField]
        [UIHint(UIHint.Variable)]
        public FsmFloat faceDirection;

        [ActionSection("Storage")]
        [RequiredField]
        [UIHint(UIHint.Variable)]
        public FsmVector2 storeMotion;

        [ActionSection("Result")]
        public FsmEvent finishedEvent;

        Vector2 targetPos;
        Vector2 displacement;
        Vector2 velocity;

        public override void Reset()
        {
            gameObject = null;
            ladderTopGO = null;
            storeMotion = null;
        }

        public override void OnEnter()
        {
            GameObject self = Fsm.GetOwnerDefaultTarget(gameObject);
            if (ladderTopGO.Value == null || self == null)
            {
                return;
            }
            CharacterController2DNew controller = self.GetComponent<CharacterController2DNew>();
            CharacterAnimation anim = self.GetComponent<CharacterAnimation>();
            // The clip's end offset is mirrored by faceDirection, which this action reads but does
            // not set.
            Vector2 finalOffset = anim.AnimFinalOffset(anim.FindClip("ClimbStairUp"));
            finalOffset.x *= faceDirection.Value;
            float period = anim.GetAnimationPeriod(anim.FindClip("ClimbStairUp"));
            Vector2 ladderTopPoint = (Vector2)self.transform.position + finalOffset;
            // The target x equals the clip's end x, so only height is corrected. The height is the
            // ladder top plus half the controller's height and half its skin width, minus its
            // vertical offset; with height 1, skin 0.02 and offset 0 that is 0.51 above the top.
            float offsetY = controller.size.y / 2f + controller.skinWidth / 2f - controller.offset.y;
            targetPos.x = self.transform.position.x + finalOffset.x;
            targetPos.y = ladderTopGO.Value.transform.position.y + offsetY;
            displacement = targetPos - ladderTopPoint;
            velocity = displacement / period;

            DoCalculateClimbUpMotion();
        }

        public override void OnUpdate()
        {
            DoCalculateClimbUpMotion();
        }

        void DoCalculateClimbUpMotion()
        {
            // Each slice is velocity times frame time, clamped to what remains of the gap.
            if (displacement.magnitude != 0)
            {
                Vector2 diff = velocity * Time.deltaTime;
                if (diff.magnitude > displacement.magnitude)
                {
                    diff = displacement;
                    displacement = Vector2.zero;
                }
                else
                {
                    displacement -= diff;
                }
                storeMotion.Value = diff;
            }
            else
            {
                GameObject self = Fsm.GetOwnerDefaultTarget(gameObject);
                if (ladderTopGO.Value == null || self == null)
                {
                    return;
                }
                storeMotion.Value = targetPos - (Vector2)self.transform.position;
                Fsm.Event(finishedEvent);
                Finish();
            }
        }
    }
}

/*
 * Produces a per-frame motion that carries a character to a point below a ladder top, starting
 * from where the negated ClimbStairUp end offset would leave it, spread over one period of that
 * clip. OnEnter faces the character along the ladder and computes the gap, and each update writes
 * one slice of it into storeMotion. Once the gap is used up, a final snap to the target is
 * written, finishedEvent is sent and the action finishes.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace Clock.Actions
{
    [ActionCategory("Character 2d")]
    public class NewController2dCalculateClimbDownMotion : FsmStateAction
    {
        [RequiredField]
        public FsmOwnerDefault gameObject;
        [RequiredField]
        [UIHint(UIHint.Variable)]
        public FsmGameObject ladderTopGO;
        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmFloat faceDirection;
        [RequiredField]
        public FsmVector2 offset;

        [RequiredField]
        [ActionSection("Storage")]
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
            finishedEvent = null;
        }

        public override void OnEnter()
        {
            GameObject self = Fsm.GetOwnerDefaultTarget(gameObject);
            if (ladderTopGO.Value == null || self == null)
            {
                return;
            }
            // The Ladder component is read from the ladder top's parent object.
            GameObject ladderGO = ladderTopGO.Value.transform.parent.gameObject;
            CharacterController2DNew controller = self.GetComponent<CharacterController2DNew>();
            CharacterAnimation anim = self.GetComponent<CharacterAnimation>();
            Ladder ladder = ladderGO.GetComponent<Ladder>();
            // Facing is forced from the ladder by setting both faceDirection and the sign of the x
            // scale. A ladder with neither direction leaves both as they were.
            if (ladder.ladderDirection == Ladder.LadderDirection.Left)
            {
                faceDirection.Value = -1;
                Vector3 scale = self.transform.localScale;
                scale.x = -Mathf.Abs(scale.x);
                self.transform.localScale = scale;
            }
            else if (ladder.ladderDirection == Ladder.LadderDirection.Right)
            {
                faceDirection.Value = 1;
                Vector3 scale = self.transform.localScale;
                scale.x = Mathf.Abs(scale.x);
                self.transform.localScale = scale;
            }
            // The clip's end offset is negated here and mirrored in x by the facing.
            Vector2 finalOffset = -anim.AnimFinalOffset(anim.FindClip("ClimbStairUp"));
            finalOffset.x *= faceDirection.Value;
            float period = anim.GetAnimationPeriod(anim.FindClip("ClimbStairUp"));
            Vector2 ladderTopPoint = (Vector2)self.transform.position + finalOffset;
            // Drops the target below the ladder top by half the top collider's height, the
            // controller's skin width, half its height and its vertical offset. For a collider 0.2
            // high, skin 0.02, height 1 and offset 0, the target sits 0.1 + 0.02 + 0.5 = 0.62
            // below the top, plus offset.y.
            float offsetY = -ladderTopGO.Value.GetComponent<BoxCollider2D>().size.y / 2f - controller.skinWidth - controller.size.y / 2f - controller.offset.y;
            targetPos.x = ladderTopGO.Value.transform.position.x + offset.Value.x * faceDirection.Value;
            targetPos.y = ladderTopGO.Value.transform.position.y + offsetY + offset.Value.y;
            displacement = targetPos - ladderTopPoint;
            // Spreads the gap over the clip period, so a gap of (0.3, 0) over 0.6 seconds moves
            // 0.5 units per second.
            velocity = displacement / period;

            DoCalculateClimbDownMotion();
        }

        public override void OnUpdate()
        {
            DoCalculateClimbDownMotion();
        }

        void DoCalculateClimbDownMotion()
        {
            if (displacement.magnitude != 0)
            {
                Vector2 diff = velocity * Time.deltaTime;
                // The last slice is clamped to what remains, so the total never overshoots. At 0.5
                // per second and 0.02 second frames, each slice is 0.01 until the gap runs out.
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
                // On the update after the gap is used up, the exact difference between the target
                // and the current position is written.
                storeMotion.Value = targetPos - (Vector2)self.transform.position;
                Fsm.Event(finishedEvent);
                Finish();
            }
        }
    }
}

/*
 * Produces a per-frame motion that moves a character to a point beside a ladder over a given time.
 * OnEnter faces the character along the ladder and measures the gap, and each update writes one
 * slice of it into storeMotion. Once the gap is used up, the remaining difference to the target is
 * written and finishedEvent is sent. The action stays active, so every later update repeats that
 * step.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace Clock.Actions
{
    [ActionCategory("Character 2d")]
    public class NewController2dCalculateClimbStairMotion : FsmStateAction
    {
        [RequiredField]
        public FsmOwnerDefault gameObject;
        [RequiredField]
        [UIHint(UIHint.Variable)]
        public FsmGameObject ladderGO;
        [RequiredField]
        public FsmFloat faceDirection;
        [RequiredField]
        public FsmFloat time;
        [RequiredField]
        public FsmVector2 offset;
        [ActionSection("Storage")]
        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmVector2 storeMotion;

        [ActionSection("Result")]
        public FsmEvent finishedEvent;

        Vector2 targetPos;
        Vector2 displacement;
        Vector2 velocity;

        public override void Reset()
        {
            gameObject = null;
            ladderGO = null;
            faceDirection = null;
            time = null;
            offset = null;
            storeMotion = null;
            finishedEvent = null;
        }

        public override void OnEnter()
        {
            GameObject self = Fsm.GetOwnerDefaultTarget(gameObject);
            if (ladderGO.Value == null || self == null)
            {
                return;
            }
            Ladder ladder = ladderGO.Value.GetComponent<Ladder>();
            // Both faceDirection and the sign of the x scale follow the ladder's direction; any
            // other direction leaves them unchanged.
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
            // The target is the ladder's x at the character's current height, shifted by offset
            // with its x mirrored by facing. An offset of (0.5, 0) while facing -1 gives the
            // ladder's x minus 0.5.
            targetPos.x = ladderGO.Value.transform.position.x;
            targetPos.y = self.transform.position.y;
            Vector2 offset = this.offset.Value;
            offset.x *= faceDirection.Value;
            targetPos += offset;

            displacement = targetPos - (Vector2)self.transform.position;
            // Dividing by time spreads the gap evenly, so 1 unit over 0.5 seconds moves 2 units
            // per second.
            velocity = displacement / time.Value;

            DoCalculateClimbStairMotion();
        }

        public override void OnUpdate()
        {
            DoCalculateClimbStairMotion();
        }

        void DoCalculateClimbStairMotion()
        {
            if (displacement.magnitude != 0)
            {
                Vector2 diff = velocity * Time.deltaTime;
                // The final slice is clamped to the rest of the gap, so the motion never passes
                // the target.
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
                if (ladderGO.Value == null || self == null)
                {
                    return;
                }
                storeMotion.Value = targetPos - (Vector2)self.transform.position;
                Fsm.Event(finishedEvent);
            }
        }
    }
}

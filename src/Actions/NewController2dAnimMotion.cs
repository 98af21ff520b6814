/*
 * Computes the root motion that the animator's clips on one layer produce this frame, and stores
 * it in storeMotion for the caller to apply. Clips of the current state, then of the state being
 * blended into, each add their per-frame delta scaled by their blend weight. The sum is then
 * scaled by the object's world scale. It runs on enter and on every update.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace Clock.Actions
{
    [ActionCategory("Character 2d")]
    public class NewController2dAnimMotion : FsmStateAction
    {
        [CheckForComponent(typeof(CharacterAnimation))]
        [RequiredField]
        public FsmOwnerDefault gameObject;
        [RequiredField]
        public FsmInt layerIndex;
        public FsmFloat speed;
        
        [ActionSection("Storage")]
        [RequiredField]
        [UIHint(UIHint.Variable)]
        public FsmVector2 storeMotion;

        public override void Reset()
        {
            gameObject = null;
            layerIndex = null;
            speed = 1f;
            storeMotion = null;
        }

        public override void OnEnter()
        {
            DoAnimMotion();
        }

        public override void OnUpdate()
        {
            DoAnimMotion();
        }

        private void DoAnimMotion()
        {
            GameObject self = Fsm.GetOwnerDefaultTarget(gameObject);
            Animator animator = self.GetComponent<Animator>();
            CharacterAnimation anim = self.GetComponent<CharacterAnimation>();
            Vector2 motion = Vector2.zero;
            AnimatorStateInfo currentInfo = animator.GetCurrentAnimatorStateInfo(layerIndex.Value);
            AnimatorStateInfo nextInfo = animator.GetNextAnimatorStateInfo(layerIndex.Value);
            // Weight still to be accounted for. Once the clips reach a total of 1, the remaining
            // clips, including all of the next state's, are skipped.
            float restWeight = 1f;

            foreach(var curClip in animator.GetCurrentAnimatorClipInfo(layerIndex.Value))
            {
                if (restWeight <= 0) break;
                // A state of zero length contributes nothing and consumes no weight.
                if (currentInfo.length > 0)
                {
                    float normalizedCurTime = currentInfo.normalizedTime;
                    // Playing backwards mirrors the position within the clip, so normalized time
                    // 0.3 is read as 0.7, and the negative speed makes the step size negative.
                    if (speed.Value < 0)
                    {
                        normalizedCurTime = 1 - normalizedCurTime;
                    }
                    // Looping and one-shot clips are evaluated by different CharacterAnimation
                    // methods. The time passed is clip length times normalized time, and the step
                    // is animator speed times action speed times frame time.
                    if (currentInfo.loop)
                    {
                        motion += anim.AnimEvaluateDelta(curClip.clip, currentInfo.length * normalizedCurTime, animator.speed * speed.Value * Time.deltaTime) * curClip.weight;
                        restWeight -= curClip.weight;
                    }
                    else
                    {
                        motion += anim.AnimEvaluateDeltaNoPeriod(curClip.clip, currentInfo.length * normalizedCurTime, animator.speed * speed.Value * Time.deltaTime) * curClip.weight;
                        restWeight -= curClip.weight;
                    }
                }
            }

            foreach (var curClip in animator.GetNextAnimatorClipInfo(layerIndex.Value))
            {
                if (restWeight <= 0) break;
                if (nextInfo.length > 0)
                {
                    float normalizedCurTime = nextInfo.normalizedTime;
                    if (speed.Value < 0)
                    {
                        normalizedCurTime = 1 - normalizedCurTime;
                    }
                    if (nextInfo.loop)
                    {
                        motion += anim.AnimEvaluateDelta(curClip.clip, nextInfo.length * normalizedCurTime, animator.speed * speed.Value * Time.deltaTime) * curClip.weight;
                        restWeight -= curClip.weight;
                    }
                    else
                    {
                        motion += anim.AnimEvaluateDeltaNoPeriod(curClip.clip, nextInfo.length * normalizedCurTime, animator.speed * speed.Value * Time.deltaTime) * curClip.weight;
                        restWeight -= curClip.weight;
                    }
                }
            }

            // World scale converts the clip's local motion, so a character flipped to x scale -1
            // moves left for a clip that moves right.
            Vector3 scaling = self.transform.lossyScale;
            motion.x *= scaling.x;
            motion.y *= scaling.y;
            storeMotion.Value = motion;
        }
    }
}

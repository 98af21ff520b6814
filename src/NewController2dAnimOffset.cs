/*
 * In late update, moves named child transforms by the control node offsets of the animator's clips
 * on one layer. Clips of the current state and then of the next state are scaled by their blend
 * weights. Clips naming the same node add into one entry of a dictionary that is rebuilt on each
 * call. Each summed offset is then added to the world position of the child found under that name,
 * and names with no such child are skipped.
 */
using HutongGames.PlayMaker;
using System.Collections.Generic;
using UnityEngine;

namespace Clock
{
    [ActionCategory("Character 2d")]
    public class NewController2dAnimOffset : FsmStateAction
    {
        [CheckForComponent(typeof(CharacterAnimation))]
        [RequiredField]
        public FsmOwnerDefault gameObject;
        [RequiredField]
        public FsmInt layerIndex;

        public override void Reset()
        {
            gameObject = null;
            layerIndex = 0;
        }

        public override void OnEnter()
        {
        }

        /// <summary>
        /// Runs after the animator has updated, so the shift lands on this frame's pose.
        /// </summary>
        public override void OnLateUpdate()
        {
            DoAnimOffset();
        }

        void DoAnimOffset()
        {
            GameObject self = Fsm.GetOwnerDefaultTarget(gameObject);
            Animator animator = self.GetComponent<Animator>();
            CharacterAnimation anim = self.GetComponent<CharacterAnimation>();
            Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
            AnimatorStateInfo currentInfo = animator.GetCurrentAnimatorStateInfo(layerIndex.Value);
            AnimatorStateInfo nextInfo = animator.GetNextAnimatorStateInfo(layerIndex.Value);
            float restWeight = 1f;

            foreach(var curClip in animator.GetCurrentAnimatorClipInfo(layerIndex.Value))
            {
                // Weight left to assign. Clips without a control node add no offset and use no
                // weight, and once weight reaches 0 the remaining clips are ignored. For two
                // current clips naming the same node with weights 0.6 and 0.4, the node gets 0.6
                // and 0.4 of their offsets and the next state is skipped.
                if (restWeight <= 0) break;
                string controlNodeName = anim.GetControlNodeName(curClip.clip);
                if (!string.IsNullOrEmpty(controlNodeName))
                {
                    if (offsets.ContainsKey(controlNodeName))
                    {
                        offsets[controlNodeName] += anim.GetControlNodeOffset(curClip.clip) * curClip.weight;
                        restWeight -= curClip.weight;
                    }
                    else
                    {
                        offsets[controlNodeName] = anim.GetControlNodeOffset(curClip.clip) * curClip.weight;
                        restWeight -= curClip.weight;
                    }
                }
            }

            foreach (var nextClip in animator.GetNextAnimatorClipInfo(layerIndex.Value))
            {
                if (restWeight <= 0) break;
                string controlNodeName = anim.GetControlNodeName(nextClip.clip);
                if (!string.IsNullOrEmpty(controlNodeName))
                {
                    if (offsets.ContainsKey(controlNodeName))
                    {
                        offsets[controlNodeName] += anim.GetControlNodeOffset(nextClip.clip) * nextClip.weight;
                        restWeight -= nextClip.weight;
                    }
                    else
                    {
                        offsets[controlNodeName] = anim.GetControlNodeOffset(nextClip.clip) * nextClip.weight;
                        restWeight -= nextClip.weight;
                    }
                }
            }

            foreach(string nodeName in offsets.Keys)
            {
                Transform tf = self.transform.Find(nodeName);
                if (tf!=null)
                {
                    // The offset is applied in world space, so the object's scale or flip does not
                    // change it.
                    tf.position += (Vector3)offsets[nodeName];
                }
            }
        }
    }
}

using System;
using UnityEngine;

namespace Clock
{
    /// <summary>
    /// Serializable copy of an Animator's speed and, per layer, the current state and its
    /// normalized time. A null animator stores nothing, and nothing is restored from it.
    /// </summary>
    [Serializable]
    internal class AnimatorData
    {
        public float speed;
        public int[] stateHashes;
        public float[] normalizedTimes;

        public AnimatorData(Animator value)
        {
            SetValue(value);
        }

        public void SetValue(Animator value)
        {
            stateHashes = null;
            normalizedTimes = null;
            if (value == null)
                return;

            speed = value.speed;
            stateHashes = new int[value.layerCount];
            normalizedTimes = new float[value.layerCount];
            for (int i = 0; i < value.layerCount; i++)
            {
                AnimatorStateInfo stateInfo = value.GetCurrentAnimatorStateInfo(i);
                stateHashes[i] = stateInfo.fullPathHash;
                normalizedTimes[i] = stateInfo.normalizedTime;
            }
        }

        /// <summary>
        /// Plays each stored state back at its normalized time.
        /// </summary>
        public void GetValue(Animator animator)
        {
            if (animator == null || stateHashes == null)
                return;

            animator.speed = speed;
            for (int i = 0; i < Mathf.Min(stateHashes.Length, animator.layerCount); i++)
            {
                animator.Play(stateHashes[i], i, normalizedTimes[i]);
            }
        }
    }
}

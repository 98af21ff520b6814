/*
 * Answers motion questions about a character's animation clips from per-clip displacement curves:
 * offsets between two times with or without wrapping into a repeating cycle, the time at which an
 * offset is reached, and evenly spaced sample points. Each clip shares its array index with an x
 * curve, a y curve, a control node name and a control offset. The clip-taking methods find that
 * index with GetAnimIndex and give a zero result or an empty string for an unknown clip.
 * Cycle-based methods take the cycle length from the time of the x curve's last key.
 */
using UnityEngine;


namespace Clock
{
    [ExecuteInEditMode]
    [AddComponentMenu("Scrtips/Player/Character Animation")]
    [RequireComponent(typeof(Animator))]
    public class CharacterAnimation : MonoBehaviour
    {
        [SerializeField]
        protected string animRoot;
        /// <summary>
        /// Parallel arrays: index i of each curve, name and offset array belongs to
        /// animClipPair[i], so each needs at least as many entries as animClipPair for the lookups
        /// below to stay in range.
        /// </summary>
        [SerializeField]
        protected AnimationClip[] animClipPair;
        [SerializeField]
        protected AnimationCurve[] animXCurves;
        [SerializeField]
        protected AnimationCurve[] animYCurves;
        [SerializeField]
        protected string[] animControlNodeName;
        [SerializeField]
        protected Vector2[] animControlOffset;


        public AnimationClip[] AnimClipPair
        {
            get
            {
                return animClipPair;
            }
        }

        /// <summary>
        /// 计算动画在给定时间点的相对于初始状态的位移
        /// </summary>
        private Vector2 AnimEvaluate(int animIndex, float time)
        {
            var xCurve = animXCurves[animIndex];
            var yCurve = animYCurves[animIndex];
            
            return new Vector2(xCurve.Evaluate(time), yCurve.Evaluate(time));
        }

        /// <summary>
        /// 支持循环动画的取值位置计算
        /// </summary>
        private Vector2 AnimEvaluatePeriod(int animIndex, float time)
        {
            var xCurve = animXCurves[animIndex];
            var yCurve = animYCurves[animIndex];
            float period = xCurve[xCurve.length - 1].time;
            // Folds time into one cycle. With period 1, 2.5 gives 2.5 - 2 = 0.5, -0.3 gives -0.3 -
            // 0 + 1 = 0.7, and -1.3 gives -1.3 + 1 + 1 = 0.7. The int cast truncates toward zero,
            // which is why negative times get the extra period; an exact negative multiple such as
            // -1 lands on 1, the cycle's end.
            time = time - (int)(time / period) * period + (time < 0 ? period : 0.0f);
           
            return new Vector2(xCurve.Evaluate(time), yCurve.Evaluate(time));
                
        }

        /// <summary>
        /// 计算动画距离0点在循环动画中的距离位移
        /// </summary>
        private Vector2 AnimEvaluatePeriodFromStart(int animIndex, float time)
        {
            var value1 = AnimEvaluatePeriod(animIndex, time);
            var value2 = AnimEvaluate(animIndex, 0.0f);

            return value1 - value2;
        }

        /// <summary>
        /// 计算动画距离动画终点在循环动画中的距离位移
        /// </summary>
        private Vector2 AnimEvaluatePeriodToEnd(int animIndex, float time)
        {
            // Gives the displacement still to come from time's wrapped position to the cycle end;
            // together with AnimEvaluatePeriodFromStart it forms the two halves of a step across
            // one cycle boundary in AnimEvaluateDelta.
            var curve = animXCurves[animIndex];
            var period = curve[curve.length - 1].time;
            var value1 = AnimEvaluate(animIndex, period);
            var value2 = AnimEvaluatePeriod(animIndex, time);

            return value1 - value2;
        }

        /// <summary>
        /// 判断某两点是否在同一个动画周期内
        /// </summary>
        private bool IsInSamePeriod(int animIndex, float startTime, float endTime)
        {
            var curve = animXCurves[animIndex];
            var period = curve[curve.length - 1].time;

            // Negative times move down one period because the int cast truncates toward zero: with
            // period 1, 0.3 and -0.3 would both give 0, but -0.3 becomes -1.3 and gives -1.
            if (startTime < 0)
            {
                startTime -= period;
            }

            if (endTime < 0)
            {
                endTime -= period;
            }

            var start = startTime / period;
            var end = endTime / period;


            // With period 1, times 0.2 and 0.8 both give 0 and count as one cycle, while 0.8 and
            // 1.2 give 0 and 1.
            return (int)start == (int)end;
        }


        /// <summary>
        /// 计算动画在两个时间点之间的相对位移
        /// </summary>
        public Vector2 AnimEvaluateDeltaNoPeriod(AnimationClip clip, float time, float deltaTime)
        {
            var animIndex = GetAnimIndex(clip);

            if (animIndex == -1)
            {
                return Vector2.zero;
            }

            // Neither time is wrapped, so past the last key the result follows each curve's own
            // wrap mode.
            var startTime = time;
            var endTime = time + deltaTime;
            var value1 = AnimEvaluate(animIndex, startTime);
            var value2 = AnimEvaluate(animIndex, endTime);
            
            return value2 - value1;
        }


        /// <summary>
        /// 计算某动画在两个时间点的相对位移，支持跨周期。
        /// </summary>
        public Vector2 AnimEvaluateDelta(AnimationClip clip, float time, float deltaTime)
        {
            var animIndex = GetAnimIndex(clip);
            
            if (animIndex == -1)
            {
                return Vector2.zero;
            }

            var startTime = time;
            var endTime = time + deltaTime;

            if (IsInSamePeriod(animIndex, startTime, endTime))
            {
                                
                var value1 = AnimEvaluatePeriod(animIndex, time);
                var value2 = AnimEvaluatePeriod(animIndex, time + deltaTime);
                
                return value2 - value1;
            }
            else
            {
                // Crossing cycles adds the rest of the earlier cycle plus the start of the later
                // one, negated when going backwards; this handles one boundary only.
                var periodEnd = AnimEvaluatePeriodToEnd(animIndex, Mathf.Min(startTime, endTime));
                var periodStart = AnimEvaluatePeriodFromStart(animIndex, Mathf.Max(startTime, endTime));

                // Example with period 1, time 0.8 and deltaTime 0.4: periodEnd is value(1) -
                // value(0.8) and periodStart is value(0.2) - value(0), so the sum is the motion up
                // to the boundary plus the motion after it. With time 1.2 and deltaTime -0.4, min
                // and max pick the same two parts and the sum is negated.
                return deltaTime < 0 ? -(periodEnd + periodStart) : periodEnd + periodStart;
            }
        }

        /// <summary>
        /// 计算动画在某时间点相对于初始状态的相对距离
        /// </summary>
        public Vector2 AnimEvaluateDeltaFromStart(AnimationClip clip, float time)
        {
            var animIndex = GetAnimIndex(clip);

            if (animIndex == -1)
            {
                return Vector2.zero;
            }

            var xCurve = animXCurves[animIndex];
            var yCurve = animYCurves[animIndex];
            float period = xCurve[xCurve.length - 1].time;
            var value1 = new Vector2(xCurve.Evaluate(0.0f), yCurve.Evaluate(0.0f));
            // Wraps the same way AnimEvaluatePeriod does, so only the position inside the current
            // cycle counts: for period 2 and time 5 the curves are sampled at 1.
            time = time - (int)(time / period) * period + (time < 0 ? period : 0.0f);
            var value2 = new Vector2(xCurve.Evaluate(time), yCurve.Evaluate(time));
            

            return value2 - value1;
        }


        public float GetAnimationPeriod(AnimationClip clip)
        {
            var animIndex = GetAnimIndex(clip);

            if (animIndex == -1)
            {
                return 0.0f;
            }

            var curve = animXCurves[animIndex];

            return curve[curve.length - 1].time;
        }


        /// <summary>
        /// 已知动画在某时刻的值（相对于初始值）求出动画播放的时间
        /// 但由于有些动画不同时刻的值可能相等，所以只能返回第一个满足条件的时间
        /// </summary>
        public float AnimReverseEvaluate(AnimationClip clip, float offset, float tolerance = 0.05f, float endCondition = 0.01f)
        {
            var animIndex = GetAnimIndex(clip);

            if (animIndex == -1)
            {
                return 0.0f;
            }

            var xCurve = animXCurves[animIndex];
            var yCurve = animYCurves[animIndex];
            var startValue = xCurve.keys[0].value + yCurve.keys[0].value;
            var xKeyCount = xCurve.keys.Length;
            var yKeyCount = yCurve.keys.Length;
            var minTime = 0.0f;
            var maxTime = Mathf.Min(xCurve.keys[xKeyCount - 1].time, yCurve.keys[yKeyCount - 1].time);
            // Works on the sum of x and y relative to the first keys' values, searched over 0 up
            // to the earlier of the two last key times. isLowStart records whether that sum ends
            // above where it starts, and this decides which half the bisection keeps.
            var isLowStart = xCurve.keys[xKeyCount - 1].value + yCurve.keys[yKeyCount - 1].value - xCurve.keys[0].value - yCurve.keys[0].value > 0.0f;
            var samplePoint = 0.0f;

            do
            {
                samplePoint = (minTime + maxTime) / 2.0f;
                var value = xCurve.Evaluate(samplePoint) + yCurve.Evaluate(samplePoint) - startValue;
                var delta = value - offset;

                if (Mathf.Abs(delta) < tolerance)
                {
                    break;
                }

                // In the rising case a sample above the target means the target lies earlier, so
                // the upper bound moves down; the falling case swaps the roles of the bounds.
                if (isLowStart)
                {
                    if (delta > 0)
                    {
                        maxTime = samplePoint;
                    }
                    else
                    {
                        minTime = samplePoint;
                    }
                }
                else
                {
                    if (delta > 0)
                    {
                        minTime = samplePoint;
                    }
                    else
                    {
                        maxTime = samplePoint;
                    }
                }

            }
            while (maxTime - minTime > endCondition);

            // After a tolerance break the bounds have not changed since the last sample, so this
            // midpoint equals that sample. Otherwise the interval is at most endCondition wide:
            // starting from 0 to 1 with 0.01, that takes seven halvings, since 1/64 is still wider
            // than 0.01 and 1/128 is not.
            return (maxTime + minTime) / 2.0f;
        }


        /// <summary>
        /// 已知动画在某时刻的y值（相对于初始值）求出动画播放的时间
        /// </summary>
        public float AnimReverseEvaluateY(AnimationClip clip, float offsetY, float tolerance = 0.05f, float endCondition = 0.01f)
        {
            var animIndex = GetAnimIndex(clip);

            if (animIndex == -1)
            {
                return 0.0f;
            }

            var yCurve = animYCurves[animIndex];
            var index1 = 0;
            var index2 = 0;
            var startValue = yCurve.keys[0].value;
            var allSame = true;

            // Finds the first neighboring key pair whose values, relative to the first key, lie
            // strictly on opposite sides of offsetY (their differences from it multiply to a
            // negative number), giving a span the bisection can start from.
            for (var i = 1; i < yCurve.keys.Length; i++)
            {
                index1 = i - 1;
                index2 = i;

                var delta1 = yCurve[index1].value - startValue;
                var delta2 = yCurve[index2].value - startValue;

                if ((delta1 - offsetY) * (delta2 - offsetY) < 0)
                {
                    allSame = false;
                    break;
                }
            }

            // Without such a pair the result is 0. This happens for a single-key curve, for a
            // target outside every key span, and for a target met only exactly at key values,
            // where the product is 0.
            if (allSame)
            {
                return 0.0f;
            }

            var minTime = yCurve.keys[index1].time;
            var maxTime = yCurve.keys[index2].time;
            // The direction comes from the two bracketing keys only.
            var isLowStart = yCurve.keys[index2].value - yCurve.keys[index1].value > 0.0f;
            var samplePoint = 0.0f;

            do
            {
                samplePoint = (minTime + maxTime) / 2.0f;
                var value = yCurve.Evaluate(samplePoint) - startValue;
                var delta = value - offsetY;

                if (Mathf.Abs(delta) < tolerance)
                {
                    break;
                }

                if (isLowStart)
                {
                    if (delta > 0)
                    {
                        maxTime = samplePoint;
                    }
                    else
                    {
                        minTime = samplePoint;
                    }
                }
                else
                {
                    if (delta > 0)
                    {
                        minTime = samplePoint;
                    }
                    else
                    {
                        maxTime = samplePoint;
                    }
                }

            }
            while (maxTime - minTime > endCondition);

            return (maxTime + minTime) / 2.0f;
        }


        /// <summary>
        /// 计算动画的最终位移相对于初始状态
        /// </summary>
        public Vector2 AnimFinalOffset(AnimationClip clip)
        {
            var animIndex = GetAnimIndex(clip);

            if (animIndex == -1)
            {
                return Vector2.zero;
            }

            var curve = animXCurves[animIndex];
            float period = curve[curve.length - 1].time;

            // Net displacement over one full cycle: the value at the x curve's last key time minus
            // the value at 0.
            return AnimEvaluate(animIndex, period) - AnimEvaluate(animIndex, 0.0f);
        }

        public AnimationClip FindClip(string name)
        {
            // Matches by name, not by reference, and returns the first match or null.
            foreach (var clip in AnimClipPair)
            {
                if (clip.name == name)
                {
                    return clip;
                }
            }

            return null;
        }


        public Vector2[] GetAnimationSamplePoints(AnimationClip clip, int segment)
        {
            // Requiring at least two points keeps period / (segment - 1) from dividing by zero,
            // and both ends of the cycle are always sampled.
            if (segment < 2)
            {
                segment = 2;
            }

            var index = GetAnimIndex(clip);
            var result = new Vector2[segment];

            if (index != -1)
            {
                var curve = animXCurves[index];
                var period = curve[curve.length - 1].time;
                var interval = period / (segment - 1);
                var value1 = AnimEvaluate(index, 0.0f);

                // Example: segment 5 and period 2 give interval 0.5 and samples at 0, 0.5, 1, 1.5
                // and 2, each relative to the value at 0.
                for (var i = 0; i < segment; i++)
                {
                    result[i] = AnimEvaluate(index, interval * i) - value1;
                    // Scaled by this object's local scale, so a negative x scale mirrors the
                    // points.
                    result[i].x *= transform.localScale.x;
                    result[i].y *= transform.localScale.y;
                }
            }

            return result;
        }


        public string GetControlNodeName(AnimationClip clip)
        {
            var animIndex = GetAnimIndex(clip);

            if (animIndex == -1)
            {
                return string.Empty;
            }

            return animControlNodeName[animIndex];
        }

        public Vector2 GetControlNodeOffset(AnimationClip clip)
        {
            var animIndex = GetAnimIndex(clip);

            if (animIndex == -1)
            {
                return Vector2.zero;
            }

            return animControlOffset[animIndex];
        }

        private int GetAnimIndex(AnimationClip clip)
        {
            for (var i = 0; i < animClipPair.Length; i++)
            {
                // Compares by reference using Unity's object equality, so a different clip with
                // the same name is not found; if a clip appears twice, the first slot wins.
                if (animClipPair[i] == clip)
                {
                    return i;
                }
            }

            return -1;
        }

    }
}

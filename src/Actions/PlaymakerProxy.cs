/*
 * Holds PlayMaker state actions that a state machine runs from its states. Each action derives
 * from FsmStateAction: Reset sets the inspector defaults, OnEnter runs once when the state is
 * entered, and actions that keep working rely on OnUpdate each frame until they call Finish. The
 * animator actions read the current state info of one layer from the Animator on the owner target,
 * then send an event and finish once their condition holds. The bitmask actions write one bit or
 * every bit of an int variable from a bool and finish at once.
 */
using System;
using UnityEngine;
using Clock;
using HutongGames.PlayMaker;
using TooltipAttribute = HutongGames.PlayMaker.TooltipAttribute;



namespace Clock.Actions
{
    [ActionCategory("Clock")]
    public class UISetMaxEnergy : FsmStateAction
    {
        [RequiredField]
        public FsmFloat maxEnergy;

        public bool isEveryFrame;

        public override void Reset()
        {
            maxEnergy = new FsmFloat() { UseVariable = true };
            isEveryFrame = false;
        }

        public override void OnEnter()
        {
            DoUISetMaxEnergy();

            if (!isEveryFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoUISetMaxEnergy();
        }

        private void DoUISetMaxEnergy()
        {

        }
    }

    [ActionCategory("Clock")]
    public class UIShowHint : FsmStateAction
    {
        [RequiredField]
        [CheckForComponent(typeof(CharacterController2D))]
        public FsmOwnerDefault gameObject;

        [RequiredField]
        public FsmString key1;

        public FsmString key2;

        public override void Reset()
        {
            gameObject = null;
            key1 = null;
            key2 = null;
        }

        public override void OnEnter()
        {
            Finish();
        }
    }

    /// <summary>
    /// Multiplies the x and y of a Vector2 variable by separate factors, either once on entry or
    /// again on every update while isEveryFrame is set.
    /// </summary>
    [ActionCategory("Vector2")]
    public class Vector2MultiplyXY : FsmStateAction
    {
        [RequiredField]
        [UIHint(UIHint.Variable)]
        public FsmVector2 vector2Variable;

        public FsmFloat multiplyX;

        public FsmFloat multiplyY;

        public bool isEveryFrame;
        public bool isPerSecond;

        public override void Reset()
        {
            vector2Variable = null;
            // Both factors default to 0, so an action left at its defaults zeroes the vector.
            multiplyX = 0;
            multiplyY = 0;
            isEveryFrame = false;
            isPerSecond = false;
        }

        public override void OnEnter()
        {
            DoVector2MultiplyXY();

            if (!isEveryFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoVector2MultiplyXY();
        }

        private void DoVector2MultiplyXY()
        {
            Vector2 v = vector2Variable.Value;
            // Per second, each factor is spread over the frame's time, so X 0.5 halves x once a
            // second at any frame rate.
            v.x *= isPerSecond ? Mathf.Pow(multiplyX.Value, Time.deltaTime) : multiplyX.Value;
            // In per-second mode at 60 fps, a factor of 0.5 becomes 0.5^(1/60), about 0.9885 each
            // frame, and sixty frames multiply back to 0.5. A factor of 0 gives 0 on any frame
            // with a positive deltaTime, and a negative factor raised to a fractional power gives
            // NaN.
            v.y *= isPerSecond ? Mathf.Pow(multiplyY.Value, Time.deltaTime) : multiplyY.Value;

            // Vector2 is a value type, so the scaled copy takes effect only once it is assigned
            // back here.
            vector2Variable.Value = v;
        }
    }

    /// <summary>
    /// Polls the normalized time of the layer's current state. Once that time passes the chosen
    /// range or threshold test, it sends sendEvent and finishes.
    /// </summary>
    [ActionCategory("Animator")]
    [Tooltip("Wait specified state finished, check using percent.\nChecking will no be treated as finish if the statename is not matched.")]
    public class WaitAnimatorState : FsmStateAction
    {
        public enum CheckType
        {
            Between,
            OutOf,
            GreaterThan,
            LesserThan,
        }

        [Tooltip("The target. An Animator component and a PlayMakerAnimatorProxy component are required")]
        [RequiredField]
        [CheckForComponent(typeof(Animator))]
        public FsmOwnerDefault gameObject;

        [RequiredField]
        [Tooltip("The layer's index")]
        public FsmInt layerIndex;

        [RequiredField]
        [Tooltip("State name to check")]
        public FsmString stateName;

        [Tooltip("[Between] and [OutOf] will use float1Value and float2Value, [GreaterThan] and [LesserThan] will use floatValue")]
        public CheckType percentCheckType;

        [ActionSection("Parameters")]
        [Tooltip("Between float1Value and float2Value, or out of float1Value and float2Value")]
        public FsmFloat float1Value;
        [Tooltip("Between float1Value and float2Value, or out of float1Value and float2Value")]
        public FsmFloat float2Value;
        [ActionSection("Parameter")]
        [Tooltip("Greater than floatValue or lesser than floatValue")]
        public FsmFloat floatValue;

        [ActionSection("Result")]
        public FsmEvent sendEvent;

        [UIHint(UIHint.Variable)]
        public FsmBool storeResult;

        [ActionSection("Optional")]
        public bool isIncludingEqual;
        public bool isEveryFrame;

        public override void Reset()
        {
            gameObject = null;
            layerIndex = 0;
            stateName = string.Empty;
            percentCheckType = CheckType.Between;
            float1Value = 0f;
            float2Value = 1f;
            floatValue = 1f;
            sendEvent = null;
            isIncludingEqual = true;
            isEveryFrame = true;
        }

        public override void OnEnter()
        {
            DoWait();

            // isEveryFrame is on by default, so the action keeps checking on each update. If it is
            // turned off, OnEnter checks once and finishes whether or not the test passed, sending
            // the event only on a pass.
            if (!isEveryFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoWait();
        }

        private void DoWait()
        {
            // If the current state is not the named one, r stays false, so storeResult is set to
            // false and the action keeps waiting.
            bool r = false;
            GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
            Animator animator = go.GetComponent<Animator>();
            AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(layerIndex.Value);
            if (state.IsName(stateName.Value))
            {
                // The integer part of normalizedTime counts whole passes, so 1.25 means a quarter
                // of the way into the second loop. A Between test from 0 to 1 therefore fails once
                // a looping state has played through.
                float animNormalizedTime = state.normalizedTime;

                switch (percentCheckType)
                {
                    case CheckType.Between:
                    // The default label shares the Between test for any value outside the four
                    // named ones.
                    default:
                        if (isIncludingEqual)
                        {
                            // Min and Max make the order of the bounds irrelevant: float1Value 0.8
                            // with float2Value 0.2 tests the same range, 0.2 to 0.8, as the
                            // reverse.
                            r = animNormalizedTime >= Mathf.Min(float1Value.Value, float2Value.Value) && animNormalizedTime <= Mathf.Max(float1Value.Value, float2Value.Value);
                        }
                        else
                        {
                            r = animNormalizedTime > Mathf.Min(float1Value.Value, float2Value.Value) && animNormalizedTime < Mathf.Max(float1Value.Value, float2Value.Value);
                        }
                        break;

                    case CheckType.OutOf:
                        if (isIncludingEqual)
                        {
                            // With isIncludingEqual set, the bounds themselves pass both Between
                            // and OutOf: at 0.2 with bounds 0.2 and 0.8, each test is true.
                            r = animNormalizedTime <= Mathf.Min(float1Value.Value, float2Value.Value) || animNormalizedTime >= Mathf.Max(float1Value.Value, float2Value.Value);
                        }
                        else
                        {
                            r = animNormalizedTime < Mathf.Min(float1Value.Value, float2Value.Value) || animNormalizedTime > Mathf.Max(float1Value.Value, float2Value.Value);
                        }
                        break;

                    case CheckType.GreaterThan:
                        if (isIncludingEqual)
                        {
                            r = animNormalizedTime >= floatValue.Value;
                        }
                        else
                        {
                            r = animNormalizedTime > floatValue.Value;
                        }
                        break;

                    case CheckType.LesserThan:
                        if (isIncludingEqual)
                        {
                            r = animNormalizedTime <= floatValue.Value;
                        }
                        else
                        {
                            r = animNormalizedTime < floatValue.Value;
                        }
                        break;
                }
            }
            

            // The result is written on every check, so a bound variable reads false for each frame
            // spent waiting.
            storeResult.Value = r;

            if (r)
            {
                Fsm.Event(sendEvent);
                // Finish ends the polling, so the event is sent only once per entry into the
                // state.
                Finish();
            }
        }
    }

    /// <summary>
    /// Finishes on the first update where every enabled condition holds. With checkName and
    /// checkPercent both off it never finishes.
    /// </summary>
    [TooltipAttribute("Wait until condition is finished")]
    [ActionCategory("Animator")]
    public class WaitCurrentAnimatorStateFinish : FsmStateAction
    {
        [Tooltip("The target. An Animator component and a PlayMakerAnimatorProxy component are required")]
        [RequiredField]
        [CheckForComponent(typeof(Animator))]
        public FsmOwnerDefault gameObject;

        [RequiredField]
        [Tooltip("The layer's index")]
        public FsmInt layerIndex;

        [Tooltip("True if check name hash for current state")]
        public bool checkName;
        public FsmString stateName;

        [Tooltip("True if check normalizedTime for current state")]
        public bool checkPercent;
        [Tooltip("Finished condition, finished if normalizedTime is greater (including equal) than it, 0 stands for 0%, 1 stands for 100%, None stands for no limit")]
        public FsmFloat finishGreaterThan;
        [Tooltip("Finished condition, finished if normalizedTime is lesser (not including equal) than it, 0 stands for 0%, 1 stands for 100%, None stands for no limit")]
        public FsmFloat finishLesserThan;

        [Tooltip("Target of event")]
        [ActionSection("Event")]
        public FsmEventTarget eventTarget;
        [Tooltip("Event to send when finished")]
        public FsmEvent finishedEvent;

        int animatorHash;

        public override void Reset()
        {
            gameObject = null;
            layerIndex = 0;
            checkName = true;
            checkPercent = false;
            finishGreaterThan = 1f;
            finishLesserThan = 0f;
            eventTarget = null;
            finishedEvent = null;
        }

        public override void OnEnter()
        {
            Animator anim = Fsm.GetOwnerDefaultTarget(gameObject).GetComponent<Animator>();
            AnimatorStateInfo currentState = anim.GetCurrentAnimatorStateInfo(layerIndex.Value);
        }

        public override void OnUpdate()
        {
            // The animator and its state info are fetched again on each update, so a state change
            // on the layer is seen on the next frame.
            Animator anim = Fsm.GetOwnerDefaultTarget(gameObject).GetComponent<Animator>();
            AnimatorStateInfo currentState = anim.GetCurrentAnimatorStateInfo(layerIndex.Value);

            bool isFinished = false;

            // isFinished starts false. With only checkName set, the wait ends on the first update
            // where the named state is current on the layer.
            if (checkName)
            {
                isFinished = currentState.IsName(stateName.Value);
            }
            
            if (checkPercent)
            {
                // With checkName too, both tests must pass, so the named state has to reach the
                // percent. With the defaults 1 and 0, the wait ends when normalizedTime reaches 1.0
                // (end of the first pass) or drops below 0.
                isFinished = (!checkName || isFinished) && (currentState.normalizedTime >= finishGreaterThan.Value || currentState.normalizedTime < finishLesserThan.Value);
            }

            if (isFinished)
            {
                // The finished event is sent through eventTarget instead of the plain Fsm.Event
                // used by the other actions.
                Fsm.Event(eventTarget, finishedEvent);
                Finish();
            }
        }
    }

    [ActionCategory("Time")]
    [TooltipAttribute("Wait until next frame")]
    public class WaitUntilNextFrame : FsmStateAction
    {
        [Tooltip("Event to send on next frame")]
        public FsmEvent sendEvent;

        /// <summary>
        /// The first OnUpdate after entry sets this flag, and OnEnter clears it so each entry into
        /// the state waits again.
        /// </summary>
        bool isUpdated;

        public override void Reset()
        {
            sendEvent = null;
        }

        public override void OnEnter()
        {
            isUpdated = false;
        }

        public override void OnUpdate()
        {
            // The first update only sets the flag, and the event and Finish happen on the second
            // update after entering.
            if (isUpdated)
            {
                Fsm.Event(sendEvent);
                Finish();
            }

            isUpdated = true;
        }
    }

    /// <summary>
    /// Sets or clears one bit of an int variable to match a bool, then finishes at once.
    /// </summary>
    [ActionCategory(ActionCategory.Math)]
    [TooltipAttribute("Read a boolean value from a bitmask by using a bit which ranged from 0 to 31")]
    public class WriteBitmask : FsmStateAction
    {
        [RequiredField]
        [UIHint(UIHint.Variable)]
        [Tooltip("Boolean variable read from, mask be a int value")]
        public FsmInt bitmask;

        [RequiredField]
        [Tooltip("Which bit the boolean variable read from, should be [0, 31]")]
        public FsmInt bit;

        [RequiredField]
        [Tooltip("Variable to store result")]
        public FsmBool value;

        public override void Reset()
        {
            bitmask = null;
            bit = 0;
            value = new FsmBool(){UseVariable = true};
        }

        public override void OnEnter()
        {
            if (value.Value)
            {
                // Masking with 31 keeps the shift within 0 to 31, so bit 33 acts as bit 1 and bit
                // -1 as bit 31. For example, mask 5 (binary 101) with bit 1 and true becomes 7
                // (binary 111).
                bitmask.Value |= 1 << (bit.Value & 31);
            } else
            {
                // Clearing uses the inverted single-bit mask, so mask 5 with bit 2 and false
                // becomes 1. Bit 31 is the sign bit, so setting it makes the mask negative.
                bitmask.Value &= ~(1 << (bit.Value & 31));
            }

            Finish();
        }
    }

    /// <summary>
    /// Sets every bit of an int variable to the same bool, then finishes.
    /// </summary>
    [ActionCategory(ActionCategory.Math)]
    [TooltipAttribute("Write all bit of a given bitmask")]
    public class WriteBitmaskAll : FsmStateAction
    {
        [RequiredField]
        [UIHint(UIHint.Variable)]
        [Tooltip("Boolean variable read from, mask be a int value")]
        public FsmInt bitmask;

        [RequiredField]
        [Tooltip("Variable to store result")]
        public FsmBool value;

        public override void Reset()
        {
            bitmask = null;
            value = new FsmBool() { UseVariable = true };
        }

        public override void OnEnter()
        {
            if (value.Value)
            {
                // ~0 is -1, the int with all 32 bits set.
                bitmask.Value = ~0;
            }
            else
            {
                bitmask.Value = 0;
            }

            Finish();
        }
    }
}

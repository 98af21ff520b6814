/*
 * Reads the last animator state recorded on the owner CounterObject's top phase and branches on
 * it. The recorded hash is compared, in list order, with the hash of each listed state name. On
 * the first match the hash and normalized time are stored and the paired event is sent. With
 * isEveryFrame the check repeats on each update until a match is found.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Clock.Actions
{
    [ActionCategory("Animator")]
    public class LastStateSwitch : FsmStateAction
    {
        [RequiredField]
        [CheckForComponent(typeof(CounterObject))]
        public FsmOwnerDefault gameObject;

        /// <summary>
        /// compareTo and sendEvent are paired by index, so both arrays must keep the same length.
        /// </summary>
        [CompoundArray("State name Switches", "Compare String", "Send Event")]
        public FsmString[] compareTo;
        public FsmEvent[] sendEvent;

        [UIHint(UIHint.Variable)]
        public FsmInt storeStateNameHash;

        [UIHint(UIHint.Variable)]
        public FsmFloat storeNormalizedTime;

        public bool isEveryFrame;

        public override void Reset()
        {
            gameObject = null;
            compareTo = new FsmString[1];
            sendEvent = new FsmEvent[1];
            storeStateNameHash = null;
            storeNormalizedTime = null;
            isEveryFrame = false;
        }

        public override void OnEnter()
        {
            DoSwitch();

            if (!isEveryFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoSwitch();
        }

        void DoSwitch()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
            CounterObject co = go.GetComponent<CounterObject>();

            if (co != null)
            {
                int compareToIndex = -1;
                for (int i = 0; i < compareTo.Length; i++)
                {
                    // Names are hashed with Animator.StringToHash, so they must match the recorded
                    // state names exactly.
                    if (co.topPhase.lastStateNameHash == Animator.StringToHash(compareTo[i].Value))
                    {
                        compareToIndex = i;
                        break;
                    }
                }

                if (compareToIndex != -1)
                {
                    storeStateNameHash.Value = co.topPhase.lastStateNameHash;
                    storeNormalizedTime.Value = co.topPhase.lastNormalizedTime;
                    Fsm.Event(sendEvent[compareToIndex]);

                    Finish();
                }
            }
        }
    }
}

/*
 * Copies the current top phase of the owner's CounterObject, namely its name, percent, last state
 * name hash and last normalized time, into FSM variables once on entry or each frame when
 * isEveryFrame is set.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace Clock.Actions
{
    [ActionCategory("Clock")]
    public class GetTopPhaseInfo : FsmStateAction
    {
        [CheckForComponent(typeof(CounterObject))]
        [RequiredField]
        public FsmOwnerDefault gameObject;

        [UIHint(UIHint.Variable)]
        public FsmString storePhaseName;

        [UIHint(UIHint.Variable)]
        public FsmFloat storePercent;

        [UIHint(UIHint.Variable)]
        public FsmInt storeLastStateNameHash;

        [UIHint(UIHint.Variable)]
        public FsmFloat storeLastNormalizedTime;

        [UIHint(UIHint.Variable)]
        public FsmFloat storePhasePeriod;

        [UIHint(UIHint.Variable)]
        public FsmFloat storeStatePeriod;

        /// <summary>
        /// Set to keep the outputs tracking the top phase as it changes, rather than finishing
        /// after one read.
        /// </summary>
        [ActionSection("Optional")]
        public bool isEveryFrame;

        public override void Reset()
        {
            gameObject = null;
            storePhaseName = null;
            storePercent = null;
            storeLastStateNameHash = null;
            storeLastNormalizedTime = null;

            isEveryFrame = false;
        }

        public override void OnEnter()
        {
            DoGetTopPhaseInfo();

            if(!isEveryFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoGetTopPhaseInfo();
        }

        private void DoGetTopPhaseInfo()
        {
            var owner = Fsm.GetOwnerDefaultTarget(gameObject);
            // The owner is expected to carry a CounterObject, which the CheckForComponent
            // attribute asks for in the editor.
            var counter = owner.GetComponent<CounterObject>();

            // Each value is read from counter.topPhase, so the four outputs follow whatever phase
            // is on top when the call runs.
            storePhaseName.Value = counter.topPhase.name;
            storePercent.Value = counter.topPhase.percent;
            storeLastStateNameHash.Value = counter.topPhase.lastStateNameHash;
            storeLastNormalizedTime.Value = counter.topPhase.lastNormalizedTime;
        }
    }

}

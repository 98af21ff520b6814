/*
 * Follows an ActivateArea component to the object it targets and reports that object and its
 * CanPlay and CanRewind flags, read from the bool variables of the target's PlayMaker FSM. It runs
 * once on entry or every frame when isEveryFrame is set, and any missing link in the chain clears
 * all three outputs.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Clock.Actions
{
    [ActionCategory("Clock")]
    [Tooltip("Get target energy state")]
    public class GetTargetEnergyState : FsmStateAction
    {
        [RequiredField]
        [Tooltip("Target to check state")]
        public FsmGameObject activateAreaTarget;

        [Tooltip("Store if target can play")]
        [UIHint(UIHint.Variable)]
        public FsmBool storeCanPlay;

        [Tooltip("Store if target can rewind")]
        [UIHint(UIHint.Variable)]
        public FsmBool storeCanRewind;

        [UIHint(UIHint.Variable)]
        public FsmGameObject storeTarget;

        public bool isEveryFrame;

        public override void Reset()
        {
            activateAreaTarget = null;
            storeCanPlay = null;
            storeCanRewind = null;
            storeTarget = null;
            isEveryFrame = false;
        }

        public override void OnEnter()
        {
            DoGetTargetEnergyState();

            if(!isEveryFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoGetTargetEnergyState();
        }

        private void DoGetTargetEnergyState()
        {
            if(activateAreaTarget.Value != null)
            {
                var tool = activateAreaTarget.Value.GetComponent<ActivateArea>();

                // Both the ActivateArea and its target must exist; otherwise control falls through
                // to the reset below.
                if( null != tool && null != tool.target)
                {
                    storeTarget.Value = tool.target;

                    // GetComponent returns a single PlayMakerFSM, so the flags come from whichever
                    // one Unity hands back first on the target.
                    var fsm = tool.target.GetComponent<PlayMakerFSM>();
                    storeCanPlay.Value = fsm.FsmVariables.GetFsmBool("CanPlay").Value;
                    storeCanRewind.Value = fsm.FsmVariables.GetFsmBool("CanRewind").Value;

                    return;
                }
            }

            // Reached when the area object, its ActivateArea or its target is missing, so values
            // from an earlier target do not linger.
            storeTarget.Value = null;
            storeCanPlay.Value = false;
            storeCanRewind.Value = false;
        }
    }

}

/*
 * Finishes as soon as the state is entered, without reading or writing any variables, so its state
 * moves on straight away.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Clock.Actions
{
    [ActionCategory("Save/Load")]
    [Tooltip("Load Fsm variables(Bool, Int, Flaot, String) from a file")]
    public class LoadFsmVariables : FsmStateAction
    {
        /// <summary>
        /// Defined but not referenced; OnEnter finishes at once.
        /// </summary>
        const string fileName = "SaveData.sav";

        public override void Reset()
        {

        }

        public override void OnEnter()
        {
            Finish();
        }
    }
}

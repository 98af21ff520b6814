using System;
using UnityEngine;

namespace Clock
{
    /// <summary>
    /// Serializable copy of one FSM: its name, active state and variables.
    /// </summary>
    [Serializable]
    internal class PlayMakerFSMData
    {
        public string name;
        public string activeStateName;
        public FsmVariablesData variables;

        public PlayMakerFSMData(PlayMakerFSM value)
        {
            name = value.FsmName;
            activeStateName = value.ActiveStateName;
            variables = new FsmVariablesData(value.FsmVariables);
        }

        /// <summary>
        /// Restores only into an FSM of the same name: variables first, then the active state.
        /// </summary>
        public void GetValue(PlayMakerFSM fsm)
        {
            if (fsm == null || fsm.FsmName != name)
                return;

            variables.GetValue(fsm.FsmVariables);
            if (!string.IsNullOrEmpty(activeStateName))
            {
                fsm.SetState(activeStateName);
            }
        }
    }
}

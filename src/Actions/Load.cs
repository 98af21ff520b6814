/*
 * Loads the saved game info, applies its global variables, then calls Load on each Savable the
 * helper finds. Only after that does it send the finished event and finish.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Clock.Actions
{
    [ActionCategory("Save/Load")]
    public class Load : FsmStateAction
    {
        public FsmEvent finishedEvent;

        public override void OnEnter()
        {
            GameInfo.Load();
            GameInfo.currentData.GetGlobalVariable();

            // Initialize savable objects
            Savable[] savables = Helper.FindObjectsOfType<Savable>(true);
            foreach (Savable savable in savables)
            {
                savable.Load();
            }

            Fsm.Event(finishedEvent);
            Finish();
        }
    }
}

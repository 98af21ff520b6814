using UnityEngine;
using HutongGames.PlayMaker;

namespace Clock.Actions
{
    [ActionCategory("Save/Load")]
    public class Save : FsmStateAction
    {
        public FsmEvent finishedEvent;

        public override void OnEnter()
        {
            // Every savable object, inactive ones too, writes into GameInfo.currentData before
            // the global variables are taken and the file is written.
            Savable[] savables = Helper.FindObjectsOfType<Savable>(true);
            foreach (Savable savable in savables)
            {
                savable.Save();
            }
            GameInfo.currentData.SetGlobalVariable();
            GameInfo.Save();

            Fsm.Event(finishedEvent);
            Finish();
        }
    }
}

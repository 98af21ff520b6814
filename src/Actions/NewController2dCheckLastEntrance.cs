/*
 * Finds the AreaEntrance whose linkedEntranceName equals lastEntranceName, stores its GameObject
 * and finishes without an event; an empty name or no match sends exitEvent instead. It runs once,
 * on entry.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Clock.Actions
{
    [ActionCategory("Character 2d")]
    public class NewController2dCheckLastEntrance : FsmStateAction
    {
        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmString lastEntranceName;

        [UIHint(UIHint.Variable)]
        public FsmGameObject storeEntranceGO;

        public FsmEvent exitEvent;

        public override void Reset()
        {
            this.lastEntranceName = null;
            this.storeEntranceGO = null;
            this.exitEvent = null;
        }

        public override void OnEnter()
        {
            if (string.IsNullOrEmpty(lastEntranceName.Value))
            {
                Fsm.Event(exitEvent);
                Finish();
                return;
            }

            // Only active entrances are returned, and when several share the name the first match
            // in the returned order wins.
            var entrances = AreaEntrance.FindObjectsOfType<AreaEntrance>();
            foreach(var e in entrances)
            {
                if (e.linkedEntranceName == lastEntranceName.Value)
                {
                    storeEntranceGO.Value = e.gameObject;
                    Finish();
                    return;
                }
            }

            // On this path storeEntranceGO is left untouched.
            Fsm.Event(exitEvent);
            Finish();
            return;
        }
    }
}

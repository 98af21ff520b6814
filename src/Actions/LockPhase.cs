/*
 * Sets the play and rewind lock flags on the owner's CounterObject from two bools once on entering
 * the state, then finishes. It does not restore the flags on exit.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Clock.Actions
{
    [ActionCategory("Clock")]
    public class LockPhase : FsmStateAction
    {
        [RequiredField]
        [CheckForComponent(typeof(CounterObject))]
        public FsmOwnerDefault gameObject;

        public FsmBool lockPlay;
        public FsmBool lockRewind;

        public override void Reset()
        {
            gameObject = null;
            lockPlay = false;
            lockRewind = false;
        }

        public override void OnEnter()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
            // The owner must have a CounterObject.
            go.GetComponent<CounterObject>().isPlayLocked = lockPlay.Value;
            go.GetComponent<CounterObject>().isRewindLocked = lockRewind.Value;
            Finish();
        }
    }
}

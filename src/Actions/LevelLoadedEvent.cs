/*
 * Sends an event each time a level finishes loading while the state is active. It does this by
 * registering a callback on an event proxy component, which is added to the FSM's object if
 * missing.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Clock.Actions
{
    [ActionCategory(HutongGames.PlayMaker.ActionCategory.Level)]
    [Tooltip("Send an event when level was loaded")]
    public class LevelLoadedEvent : FsmStateAction
    {
        [Tooltip("The event to send when level was loaded")]
        [RequiredField]
        public FsmEvent sendEvent;

        PlayMakerExEventProxy proxy;

        public override void Reset()
        {
            sendEvent = null;
        }

        public override void OnEnter()
        {
            proxy = Fsm.GameObject.GetComponent<PlayMakerExEventProxy>();
            if (proxy == null)
            {
                proxy = Fsm.GameObject.AddComponent<PlayMakerExEventProxy>();
            }

            proxy.AddOnLevelWasLoadedDelegate(OnLevelWasLoaded);
        }

        public override void OnExit()
        {
            // Unregistering here stops the callback from firing into a state that has already
            // exited.
            proxy.RemoveOnLevelWasLoadedDelegate(OnLevelWasLoaded);
        }

        void OnLevelWasLoaded()
        {
            Fsm.Event(sendEvent);
        }
    }
}

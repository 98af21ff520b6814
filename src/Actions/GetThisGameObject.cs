/*
 * Stores the game object that owns the running FSM into a variable and finishes on the same frame
 * it enters, so later actions can use the owner as an ordinary game object variable.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Clock.Actions
{
    [ActionCategory(ActionCategory.GameObject)]
    [Tooltip("Get the owner game object of current fsm")]
    public class GetThisGameObject : FsmStateAction
    {
        [UIHint(UIHint.Variable)]
        [Tooltip("Store game object to")]
        [RequiredField]
        public FsmGameObject storeThis;

        public override void Reset()
        {
            storeThis = null;
        }

        public override void OnEnter()
        {
            storeThis.Value = Fsm.GameObject;
            Finish();
        }
    }

}

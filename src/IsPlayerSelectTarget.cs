/*
 * An action in the Clock category that takes a game object and runs its check routine when the
 * state is entered and, if isEveryFrame is set, again on every update.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Clock
{
    [ActionCategory("Clock")]
    [Tooltip("Check if player's target list contain a given game object")]
    public class IsPlayerSelectTarget : FsmStateAction
    {
        [Tooltip("The game object to check in list")]
        [RequiredField]
        public FsmGameObject gameObject;

        public bool isEveryFrame;

        public override void Reset()
        {
            gameObject = null;
            isEveryFrame = false;
        }

        public override void OnEnter()
        {
            DoIsPlayerSelectTarget();

            // Without isEveryFrame the action finishes in the same frame it enters.
            if(!isEveryFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoIsPlayerSelectTarget();
        }

        private void DoIsPlayerSelectTarget()
        {
        }
    }
}

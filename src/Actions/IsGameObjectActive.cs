/*
 * Stores the activeSelf flag of a game object into a bool variable, once on entry or every frame
 * when isEveryFrame is set.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Clock.Actions
{
    [ActionCategory(ActionCategory.GameObject)]
    public class IsGameObjectActive : FsmStateAction
    {
        [RequiredField]
        public FsmGameObject gameObject;

        [UIHint(UIHint.Variable)]
        public FsmBool storeActive;

        public bool isEveryFrame;

        public override void Reset()
        {
            gameObject = null;
            storeActive = null;
            isEveryFrame = false;
        }

        public override void OnEnter()
        {
            DoCheck();

            if(!isEveryFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoCheck();
        }

        private void DoCheck()
        {
            if(null != gameObject.Value)
            {
                // activeSelf reflects only the object's own flag, so an object under an inactive
                // parent still reads true; with no object the variable keeps its old value.
                storeActive.Value = gameObject.Value.activeSelf;
            }
        }
    }

}

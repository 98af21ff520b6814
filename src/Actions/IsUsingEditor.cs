using UnityEngine;
using HutongGames.PlayMaker;

namespace Clock.Actions
{
    [ActionCategory("Editor")]
    public class IsUsingEditor : FsmStateAction
    {
        [UIHint(UIHint.Variable)]
        public FsmBool storeValue;

        public override void OnEnter()
        {
            // Copies Helper.isUsingEditor into the variable once, then finishes.
            storeValue.Value = Helper.isUsingEditor;
            Finish();
        }
    }
}

/*
 * Reports whether the loaded scene is one of two named scenes, storing the answer and sending
 * isInCutScene when it is, either once on entry or every frame when isEveryFrame is set.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Clock
{
    [ActionCategory("Clock")]
    public class IsCutSceneLevel : FsmStateAction
    {
        [UIHint(UIHint.Variable)]
        public FsmBool storeResult;
        public FsmEvent isInCutScene;
        public bool isEveryFrame;

        public override void Reset()
        {
            storeResult = null;
            isInCutScene = null;
            isEveryFrame = false;
        }

        public override void OnEnter()
        {
            DoIsCutSceneLevel();

            if(!isEveryFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoIsCutSceneLevel();
        }

        private void DoIsCutSceneLevel()
        {
            // Names must match exactly; any other scene, including a renamed one, stores false and
            // sends no event.
            if (Application.loadedLevelName == "Scene#1_Villige_House" ||
                Application.loadedLevelName == "Scene#2_Villige")
            {
                storeResult.Value = true;
                Fsm.Event(isInCutScene);
            }
            else
            {
                storeResult.Value = false;
            }
        }
    }

}

/*
 * Marks the phase of the owner's CounterObject as dirty for play, rewind or both, once on entering
 * the state or on every update when isEveryFrame is set.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Clock.Actions
{
    [ActionCategory("Clock")]
    public class MarkPhaseDirty : FsmStateAction
    {
        public enum DirtyType
        {
            Play, Rewind, PlayAndRewind
        }

        [RequiredField]
        [CheckForComponent(typeof(CounterObject))]
        public FsmOwnerDefault gameObject;

        public DirtyType type;
        public bool isEveryFrame;

        public override void Reset()
        {
            gameObject = null;
            type = DirtyType.Play;
            isEveryFrame = false;
        }

        public override void OnEnter()
        {
            DoMark();

            if (!isEveryFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoMark();
        }

        void DoMark()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
            // The field's CheckForComponent attribute flags owners that lack a CounterObject in
            // the editor.
            CounterObject co = go.GetComponent<CounterObject>();

            // This action only raises the flags and never clears them, so with isEveryFrame a flag
            // is raised again each frame even after it is cleared.
            switch (type)
            {
                case DirtyType.Play:
                    co.isPhaseDirtyPlay = true;
                    break;
                case DirtyType.Rewind:
                    co.isPhaseDirtyRewind = true;
                    break;
                case DirtyType.PlayAndRewind:
                    co.isPhaseDirtyPlay = true;
                    co.isPhaseDirtyRewind = true;
                    break;
            }
        }
    }
}

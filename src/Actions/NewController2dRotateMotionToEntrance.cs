/*
 * Turns a step length into a step toward an entrance and writes it to storedFixedMotion; the
 * length is the magnitude of motion, and the target is the in point when entering or the out point
 * when exiting. Background entrances step straight at the target, while side entrances step along
 * x only. The step is capped at the remaining distance so it lands exactly on the point, and the
 * action finishes once nothing is left to cover.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Clock.Actions
{
    [ActionCategory("Character 2d")]
    public class NewController2dRotateMotionToEntrance : FsmStateAction
    {
        [RequiredField]
        [CheckForComponent(typeof(CharacterController2DNew))]
        public FsmOwnerDefault gameObject;

        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmGameObject entranceGO;

        [RequiredField]
        public FsmVector2 motion;

        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmVector3 storedFixedMotion;

        public RotateType type = RotateType.Entering;
        public bool isEveryFrame;

        public enum RotateType
        {
            Entering,
            Exiting
        }

        public override void Reset()
        {
            gameObject = null;
            entranceGO = null;
            motion = new FsmVector2{ UseVariable = true };
            storedFixedMotion = null;
            type = RotateType.Entering;
            isEveryFrame = true;
        }

        public override void OnEnter()
        {
            this.DoRotateMotionToEntrance();
            if (!this.isEveryFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            this.DoRotateMotionToEntrance();
        }

        private void DoRotateMotionToEntrance()
        {
            var go = Fsm.GetOwnerDefaultTarget(gameObject);
            var c = go.GetComponent<CharacterController2DNew>();
            var entrance = entranceGO.Value.GetComponent<AreaEntrance>();

            Vector3 p = entrance.transform.position;
            float k = 0f;
            switch (type)
            {
            case RotateType.Entering:
                p = entrance.worldInPosition;
                k = 1f;
                break;
            
            case RotateType.Exiting:
                p = entrance.worldOutPosition;
                k = -1f;
                break;
            }
            var diff = p - c.footPosition;
            // If the foot is already at the target, storedFixedMotion keeps whatever value it held
            // before.
            if (Mathf.Approximately(diff.magnitude, 0))
            {
                Finish();
                return;
            }

            var newMotion = Vector3.zero;
            switch (entrance.type)
            {
            case AreaEntrance.EntranceType.Background:
                newMotion = diff.normalized;
                break;

            case AreaEntrance.EntranceType.Left:
                // A side step's direction comes from the entrance side and k, not from diff: a
                // left entrance steps -x when entering and +x when exiting.
                newMotion = k * Vector3.left;
                diff.y = 0f;
                break;

            case AreaEntrance.EntranceType.Right:
                newMotion = k * Vector3.right;
                diff.y = 0f;
                break;
            }

            // A motion of (0.3, 0.4) gives a length of 0.5; a background diff of (3, 4, 0) then
            // stores (0.3, 0.4, 0), while a diff only 0.2 long is stored whole.
            if (diff.magnitude > motion.Value.magnitude)
            {
                storedFixedMotion.Value = newMotion * motion.Value.magnitude;
            }
            else
            {
                storedFixedMotion.Value = diff;
            }
            // A side entrance reached along x, its height dropped above, finishes with the zero
            // step stored.
            if (Mathf.Approximately(diff.magnitude, 0))
            {
                Finish();
            }
        }
    }
}

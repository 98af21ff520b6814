/*
 * Runs once on entry to set the sign of scaleX so the character faces along its walk through an
 * entrance, keeping its magnitude; it writes only that variable and the controller's foot
 * position, not the transform. Entering aims at the entrance's in point, while exiting aims at its
 * out point after first placing the foot on the in point.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Clock.Actions
{
    [ActionCategory("Character 2d")]
    public class NewController2dFixTransformWithEntrance : FsmStateAction
    {
        [RequiredField]
        [CheckForComponent(typeof(CharacterController2DNew))]
        public FsmOwnerDefault gameObject;

        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmGameObject entranceGO;

        [UIHint(UIHint.Variable)]
        public FsmFloat scaleX;

        public ChangeType type = ChangeType.Entering;

        public enum ChangeType
        {
            Entering,
            Exiting
        }

        public override void Reset()
        {
            gameObject = null;
            entranceGO = null;
            scaleX = null;
            type = ChangeType.Entering;
        }

        public override void OnEnter()
        {

            var go = Fsm.GetOwnerDefaultTarget(gameObject);
            var c = go.GetComponent<CharacterController2DNew>();
            var entrance = entranceGO.Value.GetComponent<AreaEntrance>();
            
            Vector3 p = entrance.transform.position;
            float f = 1f;
            switch (type)
            {
            case ChangeType.Entering:
                p = entrance.worldInPosition;
                f = 1f;
                break;
            
            case ChangeType.Exiting:
                p = entrance.worldOutPosition;
                c.footPosition = entrance.worldInPosition;
                f = -1f;
                break;
            }
            switch (entrance.type)
            {
            case AreaEntrance.EntranceType.Background:
                // Entering with an in point at x 4 and the foot at x 1 gives a positive sign, so
                // scaleX becomes +|scaleX|; an x difference of zero also gives +, because
                // Mathf.Sign returns 1 for zero.
                scaleX.Value = Mathf.Sign((p - c.footPosition).x) * Mathf.Abs(scaleX.Value);
                break;

            case AreaEntrance.EntranceType.Left:
            case AreaEntrance.EntranceType.Right:
                if (entrance.type == AreaEntrance.EntranceType.Left)
                {
                    // Left entrances face -x when entering and +x when exiting; right entrances do
                    // the reverse.
                    scaleX.Value = -f * Mathf.Abs(scaleX.Value);
                }
                else if (entrance.type == AreaEntrance.EntranceType.Right)
                {
                    scaleX.Value = f * Mathf.Abs(scaleX.Value);
                }
                
                break;

            }
            Finish();
        }
    }
}

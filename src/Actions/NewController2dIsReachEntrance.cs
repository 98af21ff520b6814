/*
 * Waits until the controller's foot reaches an entrance's in point (Entering) or out point
 * (Exiting), then sends finishedEvent and finishes; by default it checks on entry and on each
 * update.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Clock.Actions
{
    [ActionCategory("Character 2d")]
    public class NewController2dIsReachEntrance : FsmStateAction
    {
        [RequiredField]
        public FsmOwnerDefault gameObject;

        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmGameObject entranceGO;

        public FsmFloat tolerence;
        public ReachType type = ReachType.Entering;

        public enum ReachType
        {
            Entering,
            Exiting
        }

        public FsmEvent finishedEvent;

        public bool isEveryFrame;

        public override void Reset()
        {
            gameObject = null;
            entranceGO = null;
            tolerence = 0.001f;
            type = ReachType.Entering;
            finishedEvent = null;
            isEveryFrame = true;
        }

        public override void OnEnter()
        {
            this.DoCheckReachEntrance();

            if (!this.isEveryFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            this.DoCheckReachEntrance();
        }

        private void DoCheckReachEntrance()
        {
            var go = Fsm.GetOwnerDefaultTarget(gameObject);
            var c = go.GetComponent<CharacterController2DNew>();
            var entrance = entranceGO.Value.GetComponent<AreaEntrance>();
            
            Vector3 p = entrance.transform.position;
            switch (type)
            {
            case ReachType.Entering:
                p = entrance.worldInPosition;
                break;
            
            case ReachType.Exiting:
                p = entrance.worldOutPosition;
                break;
            }
            var diff = p - c.footPosition;
            bool isReached = false;
            // Background entrances compare the full distance, while side entrances compare only
            // the x gap, so height is ignored there; with the default tolerence of 0.001, a
            // left-entrance gap of (0.0005, 2, 0) counts as reached, while a background gap of
            // (0.0005, 0.001, 0), about 0.00112 long, does not.
            switch (entrance.type)
            {
            case AreaEntrance.EntranceType.Background:
                // The comparison is strict and uses the tolerance's absolute value, so a tolerance
                // of zero never reports arrival.
                isReached = diff.magnitude < Mathf.Abs(tolerence.Value);
                break;

            case AreaEntrance.EntranceType.Left:
            case AreaEntrance.EntranceType.Right:
                isReached = Mathf.Abs(diff.x) < Mathf.Abs(tolerence.Value);
                break;
            }

            if (isReached)
            {
                Fsm.Event(finishedEvent);
                Finish();
            }
        }
    }
}

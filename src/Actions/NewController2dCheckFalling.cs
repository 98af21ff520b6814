/*
 * Sends overHeight and finishes once the owner has dropped further below the controller's last
 * stable position than the threshold allows, checking on entry and, with isEveryFrame on, on each
 * update.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Clock.Actions
{
    [ActionCategory("Character 2d")]
    public class NewController2dCheckFalling : FsmStateAction
    {
        [RequiredField]
        [CheckForComponent(typeof(CharacterController2DNew))]
        public FsmOwnerDefault gameObject;

        public FsmFloat heightThreshold;

        [ActionSection("Event")]
        public FsmEvent overHeight;

        [ActionSection("Optional")]
        public bool isEveryFrame;

        public override void Reset()
        {
            gameObject = null;
            heightThreshold = null;
            overHeight = null;
            isEveryFrame = false;
        }

        public override void OnEnter()
        {
            this.DoCheckFalling();

            if (!this.isEveryFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            this.DoCheckFalling();
        }

        private void DoCheckFalling()
        {
            var t = Fsm.GetOwnerDefaultTarget(gameObject).GetComponent<CharacterController2DNew>();
            // The threshold's sign is ignored: with 3 or -3, a last stable y of 10 and a current y
            // of 6.5, the drop is -3.5, which is below -3, so the event fires; rising never fires.
            if (t.transform.position.y - t.lastStablePosition.y < -Mathf.Abs(heightThreshold.Value))
            {
                Fsm.Event(overHeight);
                Finish();
            }
        }
    }
}

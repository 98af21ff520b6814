/*
 * Detects a request to go down a ladder from its top: while the vertical axis is below zero and a
 * ladder-top object is set, it stores true, points ladderGO at the ladder-top's parent and sends
 * sendEvent; otherwise it stores false. It checks once on entry and, with isEveryFrame left at its
 * reset value of true, again on each update.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Clock.Actions
{
    [ActionCategory("Character 2d")]
    public class NewController2dCheckDownStair : FsmStateAction
    {
        [RequiredField]
        public FsmOwnerDefault gameObject;

        [RequiredField]
        [UIHint(UIHint.Variable)]
        public FsmGameObject ladderTopGO;

        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmGameObject ladderGO;

        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmFloat vertAxis;

        [UIHint(UIHint.Variable)]
        [ActionSection("Storage")]
        public FsmBool storeResult;

        [ActionSection("Result")]
        public FsmEvent sendEvent;

        public bool isEveryFrame;

        public override void Reset()
        {
            gameObject = null;
            ladderTopGO = null;
            ladderGO = null;
            vertAxis = null;
            storeResult = null;
            sendEvent = null;
            isEveryFrame = true;
        }

        public override void OnEnter()
        {
            this.CheckDownStair();

            if (!this.isEveryFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            this.CheckDownStair();
        }

        private void CheckDownStair()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
            // Zero or upward input, an empty ladder top or a missing owner all fall through to
            // false.
            if (vertAxis.Value < 0f && ladderTopGO.Value != null && go != null)
            {
                storeResult.Value = true;
                // The ladder top must sit under a parent transform, and that parent's GameObject
                // becomes the ladder.
                ladderGO.Value = ladderTopGO.Value.transform.parent.gameObject;
                Fsm.Event(sendEvent);
            }
            else
            {
                storeResult.Value = false;
            }
        }
    }
}

/*
 * Tests whether a target object overlaps the owner's box or circle collider by querying Physics2D
 * directly, so no trigger callbacks or rigidbody are needed. The query runs once on entering the
 * state, or on every update with isEveryFrame. The result is stored, and the event is sent when
 * the target is found. A box collider takes precedence when both kinds are present.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Clock.Actions
{
    [Tooltip("Check if a collider is in a trigger (don't need rigidbody attached)")]
    [ActionCategory("Physics 2d")]
    public class ListenTrigger2d : FsmStateAction
    {
        [RequiredField]
        [CheckForComponent(typeof(Collider2D))]
        [Tooltip("Trigger who is listening")]
        public FsmOwnerDefault trigger;

        [Tooltip("target who is trigger listening to")]
        [RequiredField]
        [CheckForComponent(typeof(Collider2D))]
        public FsmGameObject target;

        [UIHint(UIHint.Variable)]
        [Tooltip("Store result, true if target is in the trigger, false if not")]
        public FsmBool storeResult;

        [Tooltip("Event to send if target is in trigger")]
        public FsmEvent sendEvent;

        public bool isEveryFrame;

        public override void Reset()
        {
            trigger = null;
            target = null;
            storeResult = null;
            sendEvent = null;
            isEveryFrame = false;
        }

        public override void OnEnter()
        {
            DoListenTrigger2d();

            if (!isEveryFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoListenTrigger2d();
        }

        void DoListenTrigger2d()
        {
            GameObject triggerObject = Fsm.GetOwnerDefaultTarget(trigger);
            BoxCollider2D boxCollider = triggerObject.GetComponent<BoxCollider2D>();
            CircleCollider2D circleCollider = triggerObject.GetComponent<CircleCollider2D>();
            if (boxCollider != null)
            {
                // The corners are the object's position plus and minus half the box size. For
                // example, position (1,1) and size (4,2) give corners (3,2) and (-1,0).
                Vector2 point1 = (Vector2)triggerObject.transform.position + boxCollider.size/2;
                Vector2 point2 = (Vector2)triggerObject.transform.position - boxCollider.size/2;
                Collider2D[] cols = Physics2D.OverlapAreaAll(point1, point2);
                // Reset to false before scanning, so a target that has left reads as false.
                storeResult.Value = false;
                foreach (Collider2D col in cols)
                {
                    if(col.gameObject == target.Value)
                    {
                        storeResult.Value = true;
                        // The event is sent on every check that finds the target inside.
                        Fsm.Event(sendEvent);
                        break;
                    }
                }
            }
            else if(circleCollider != null)
            {
                // The search circle is centred on the transform position and uses the collider's
                // radius value as set.
                Collider2D[] cols = Physics2D.OverlapCircleAll(triggerObject.transform.position,
                                                               circleCollider.radius);
                storeResult.Value = false;
                foreach (Collider2D col in cols)
                {
                    if (col.gameObject == target.Value)
                    {
                        storeResult.Value = true;
                        Fsm.Event(sendEvent);
                        break;
                    }
                }
            }
            else
            {
                // Any other collider kind reports false and logs a message instead of throwing.
                storeResult.Value = false;
                Debug.Log("Listen this type of trigger is not surpport.");
            }
        }
    }
}

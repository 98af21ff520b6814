/*
 * Tests whether a 2D point lies inside the owner's Collider2D by listing every collider that
 * overlaps the point and looking for the owner's among them, storing true or false, once on entry
 * or each frame with isEveryFrame.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Clock.Actions
{
    [ActionCategory("Physics 2d")]
    [Tooltip("Check if a point is in trigger 2d")]
    public class IsPointInCollider2d : FsmStateAction
    {
        [RequiredField]
        [Tooltip("Target game object of checking trigger")]
        [CheckForComponent(typeof(Collider2D))]
        public FsmOwnerDefault gameObject;

        [RequiredField]
        [Tooltip("Checking point")]
        public FsmVector2 point;

        [RequiredField]
        [UIHint(UIHint.Variable)]
        [Tooltip("Store result in")]
        public FsmBool storeResult;

        public bool isEveryFrame;

        public override void Reset()
        {
            gameObject = null;
            // Vector2.zero converts implicitly into a fixed FsmVector2, so the point starts at the
            // world origin.
            point = Vector2.zero;
            storeResult = null;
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
            if( null != Fsm.GetOwnerDefaultTarget(gameObject))
            {
                // Only the single Collider2D returned by GetComponent is compared, so other
                // colliders on the same object do not count.
                var col = Fsm.GetOwnerDefaultTarget(gameObject).GetComponent<Collider2D>();
                var overlap = Physics2D.OverlapPointAll(point.Value);
                foreach (var c in overlap)
                {
                    if( c == col)
                    {
                        storeResult.Value = true;
                        return;
                    }
                }
            }

            // Reached when there is no owner or the owner's collider is not at the point.
            storeResult.Value = false;
            return;
        }
    }
}

/*
 * Looks up the track that TrackManager holds for the target object and copies the linear and
 * angular velocity of its last entry into two variables, finishing in the same frame.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Clock.Actions
{
    [ActionCategory("Clock")]
    [Tooltip("Get and store the velocity of record track")]
    public class GetRecordedVelocity : FsmStateAction
    {
        [Tooltip("The target of velocity to get from recorded list.")]
        [RequiredField]
        public FsmOwnerDefault gameObject;

        [Tooltip("Store velcity")]
        [UIHint(UIHint.Variable)]
        public FsmVector2 storeVelocity;

        [Tooltip("Store velcity")]
        [UIHint(UIHint.Variable)]
        public FsmFloat storeAngularVelocity;

        private GameObject target;

        public override void Reset()
        {
            gameObject = null;
            storeVelocity = null;
            storeAngularVelocity = null;
        }

        public override void OnEnter()
        {
            target = Fsm.GetOwnerDefaultTarget(gameObject);

            System.Collections.Generic.List<TrackManager.TrackInfo> trackInfo = null;
            // The short-circuit keeps the index from running on a missing or empty track; in that
            // case both variables keep their previous values.
            if (TrackManager.FindTrack(target, out trackInfo) && trackInfo.Count > 0)
            {
                // Reads the last element, e.g. index 4 of a 5-entry list.
                storeVelocity.Value = trackInfo[trackInfo.Count-1].velocity;
                storeAngularVelocity.Value = trackInfo[trackInfo.Count - 1].angularVelocity;
            }

            Finish();
        }
    }

}

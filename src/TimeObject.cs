/*
 * At start, sets every SceneObject on this object and its children to full gray or to none, chosen
 * by a global FSM integer, and exposes two FSM booleans of this object.
 */
using UnityEngine;

namespace Clock
{
    [AddComponentMenu("Scripts/Object/Time Object")]
    [RequireComponent(typeof(SceneObject))]
    public class TimeObject : MonoBehaviour
    {
        void Start()
        {
            //gray mode
            if (Helper.FindGlobalFsmInt("Time Recover", 0) == 0)
            {
                // InstantChangeGrayIntensityTo also sets the target, so no fade follows; the value
                // reaches the renderer whether this runs before or after SceneObject.Start.
                foreach (var sceneObj in GetComponentsInChildren<SceneObject>())
                {
                    sceneObj.InstantChangeGrayIntensityTo(1);
                }
            }
            //recover mode
            else
            {
                foreach (var sceneObj in GetComponentsInChildren<SceneObject>())
                {
                    sceneObj.InstantChangeGrayIntensityTo(0);
                }
            }
        }

        public bool canPlay
        {
            get
            {
                return Helper.FindFsmBool(gameObject, "CanPlay", false);
            }
        }

        public bool canRewind
        {
            get
            {
                return Helper.FindFsmBool(gameObject, "CanRewind", false);
            }
        }
    }
}

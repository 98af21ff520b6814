/*
 * Greys out whatever the activate area currently targets and restores it when it stops being the
 * target. Each update compares the area's target with the remembered lastTarget. On a change,
 * every SceneObject under the old target is ramped back to intensity 1, and every SceneObject
 * under the new target is ramped to grayIntensity at the given speed. Turning the switch off,
 * losing the area object or leaving the state restores the remembered target and forgets it.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Clock.Actions
{
    [Tooltip("If target is not null, then keep target's gray intensity.\nif target is null, then make last target's gray intensity recover.")]
    [ActionCategory("Clock")]
    public class KeepActivateTargetGrayIntensity : FsmStateAction
    {
        [RequiredField]
        [Tooltip("Target scene object to change gray intensity")]
        public FsmGameObject activateAreaGameObject;

        [Tooltip("Keep gray intensity to")]
        [RequiredField]
        [HasFloatSlider(0, 1)]
        public FsmFloat grayIntensity;

        [RequiredField]
        [Tooltip("Changing speed (normalized percent per second)")]
        public FsmFloat speed;

        [Tooltip("Switch to turn on/off gray intensity keep")]
        public FsmBool isEnabled;

        /// <summary>
        /// The target whose children are currently held grey, or null when there is none.
        /// </summary>
        GameObject lastTarget;

        public override void Reset()
        {
            activateAreaGameObject = null;
            grayIntensity = 0.5f;
            speed = 1f;
        }

        public override void OnEnter()
        {
            lastTarget = null;
        }

        public override void OnUpdate()
        {
            if (activateAreaGameObject.Value != null && isEnabled.Value)
            {
                // The area object must carry an ActivateArea component for this lookup to succeed.
                GameObject target = activateAreaGameObject.Value.GetComponent<ActivateArea>().target;

                if (lastTarget != target)
                {
                    if (lastTarget != null)
                    {
                        SceneObject[] lastTargetSOs = lastTarget.GetComponentsInChildren<SceneObject>();
                        foreach (SceneObject childSO in lastTargetSOs)
                        {
                            // Restoring uses intensity 1 at speed 2 in every case, independent of
                            // the grayIntensity and speed fields.
                            childSO.LinearChangeGrayIntensityTo(1, 2);
                        }
                    }

                    // Updated before the new target is greyed, so a null target simply clears the
                    // memory.
                    lastTarget = target;
                    if (lastTarget != null)
                    {
                        SceneObject[] newTargetSOs = lastTarget.GetComponentsInChildren<SceneObject>();
                        foreach (SceneObject childSO in newTargetSOs)
                        {
                            childSO.LinearChangeGrayIntensityTo(grayIntensity.Value, speed.Value);
                        }
                    }
                }
            }
            else if (lastTarget != null)
            {
                SceneObject[] lastTargetSOs = lastTarget.GetComponentsInChildren<SceneObject>();
                foreach (SceneObject childSO in lastTargetSOs)
                {
                    childSO.LinearChangeGrayIntensityTo(1, 2);
                }

                lastTarget = null;
            }
        }

        /// <summary>
        /// Without this, the last target would stay grey after the state ends.
        /// </summary>
        public override void OnExit()
        {
            if (lastTarget != null)
            {
                SceneObject[] lastTargetSOs = lastTarget.GetComponentsInChildren<SceneObject>();
                foreach (SceneObject childSO in lastTargetSOs)
                {
                    childSO.LinearChangeGrayIntensityTo(1, 2);
                }

                lastTarget = null;
            }
        }
    }
}

/*
 * Moves the owner object on each update by a 2D velocity scaled by frame time, so the speed is per
 * second rather than per frame. The action has no Finish call and runs until its state exits.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Clock.Actions
{
    [ActionCategory("Clock")]
    [Tooltip("Move gameobject using an offset value.")]
    public class ApplyPlayerVelocity : FsmStateAction
    {
        [RequiredField]
        [UnityEngine.Tooltip("The GameObject to Move")]
        public FsmOwnerDefault gameObject;

        [RequiredField]
        [UnityEngine.Tooltip("A world position if no Target Object. Otherwise used as a local offset from the Target Object.")]
        public FsmVector2 velocity;

        /// <summary>
        /// Has no effect: the action has no OnEnter and moves the object on every
        /// update regardless.
        /// </summary>
        public bool isEveryFrame = true;

        public override void Reset()
        {
            gameObject = null;
            velocity = null;
            isEveryFrame = true;
        }

        public override void OnUpdate()
        {
            GameObject go=Fsm.GetOwnerDefaultTarget(gameObject);
            // Translate defaults to local space, so a rotated object moves along its own axes. For
            // example, velocity (2,0) with a 0.02 s frame moves it 0.04 units.
            go.transform.Translate(velocity.Value * Time.deltaTime);
        }
    }
}

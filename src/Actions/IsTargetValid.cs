/*
 * Picks the object the player may act on, then fires a give or absorb event for it. After the
 * state is entered it waits for two physics steps. Then, on each update, it reads the activate
 * area's current target and drops it if the deactivate area holds the same target. It stores the
 * result and sends the give event when the give axis is pressed and the target allows playing, or
 * else the absorb event when the absorb axis is pressed and the target allows rewinding.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Clock.Actions
{
    [ActionCategory("Clock")]
    public class IsTargetValid : FsmStateAction
    {
        [RequiredField]
        [UIHint(UIHint.Variable)]
        public FsmFloat giveAxis;
        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmFloat absorbAxis;

        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmGameObject activateAreaGO;

        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmGameObject deactivateAreaGO;

        [ActionSection("Result")]
        public FsmEvent giveEvent;

        public FsmEvent absorbEvent;

        [RequiredField]
        [UIHint(UIHint.Variable)]
        public FsmGameObject storeTarget;

        /// <summary>
        /// Set after one update finds no usable activate area. The stored target is cleared only on
        /// the second such update in a row, so a one-frame gap keeps the last target.
        /// </summary>
        bool oneFrameDelay;
        bool isFixedUpdateBegan = false;
        bool isBegan = false;

        public override void Reset()
        {
            giveAxis = null;
            absorbAxis = null;
            activateAreaGO = null;
            deactivateAreaGO = null;
            giveEvent = null;
            absorbEvent = null;
        }

        public override void OnEnter()
        {
            isFixedUpdateBegan = false;
            isBegan = false;
        }

        public override void OnUpdate()
        {
            if(isBegan)
            {
                CheckTarget();
            }
        }

        /// <summary>
        /// OnUpdate does nothing until this has run twice: the first call sets isFixedUpdateBegan
        /// and the second sets isBegan.
        /// </summary>
        public override void OnFixedUpdate()
        {
            if(!isBegan)
            {
                if(isFixedUpdateBegan)
                {
                    isBegan = true;
                }

                isFixedUpdateBegan = true;
            }
        }

        void CheckTarget()
        {
            if (activateAreaGO.Value == null || activateAreaGO.Value.GetComponent<ActivateArea>() == null)
            {
                if (oneFrameDelay)
                {
                    storeTarget.Value = null;
                }
                else
                {
                    oneFrameDelay = true;
                }

                return;
            }

            GameObject target = activateAreaGO.Value.GetComponent<ActivateArea>().target;
            oneFrameDelay = false;

            // if the top target in the activate area is deactivate area target,
            // then use null as the valid target
            if (deactivateAreaGO.Value != null && deactivateAreaGO.Value.GetComponent<DeactivateArea>() != null
                && deactivateAreaGO.Value.GetComponent<DeactivateArea>().target == target)
            {
                target = null;
            }

            storeTarget.Value = target;

            if(target == null)
            {
                return;
            }

            CounterObject co = target.GetComponent<CounterObject>();
            // A target without a CounterObject is treated as allowing both directions.
            bool play = true;
            bool rewind = true;
            if (co != null)
            {
                play = co.canPlay;
                rewind = co.canRewind;
            }

            // Give takes priority when both axes are above zero and playing is allowed.
            if (giveAxis.Value>0 && play)
            {
                Fsm.Event(giveEvent);
            }
            else if(absorbAxis.Value>0 && rewind)
            {
                Fsm.Event(absorbEvent);
            }
        }
    }
}

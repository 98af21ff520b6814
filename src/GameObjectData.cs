/*
 * Serializable snapshot of one GameObject: its own active flag, the enabled flag of each
 * Behaviour, and transform, Animator, PlayMaker FSM and CounterObject data held in helper records.
 * The constructor builds a fresh snapshot, SetValue refreshes an existing one in place, and
 * GetValue writes the stored values back onto a GameObject.
 */
using UnityEngine;

namespace Clock
{
    [System.Serializable]
    class GameObjectData
    {
        public bool isActiveSelf;
        /// <summary>
        /// Entries follow GetComponents&lt;Behaviour&gt; order, so restoring pairs each entry with
        /// a behaviour by position, not by type.
        /// </summary>
        public bool[] componentEnalbes;
        public TransformData transform;
        public AnimatorData animator;
        public PlayMakerFSMData[] fsms;
        public CounterObjectData counterObject;

        public GameObjectData(GameObject value)
        {
            // A null source leaves every field at its default, including the helper records.
            if (value == null)
                return;

            isActiveSelf = value.activeSelf;
            Behaviour[] behaviours = value.GetComponents<Behaviour>();
            componentEnalbes = new bool[behaviours.Length];
            for (int i = 0; i < behaviours.Length; i++)
            {
                componentEnalbes[i] = behaviours[i].enabled;
            }
            transform = new TransformData(value.transform);
            animator = new AnimatorData(value.GetComponent<Animator>());
            PlayMakerFSM[] fsmComponents = value.GetComponents<PlayMakerFSM>();
            fsms = new PlayMakerFSMData[fsmComponents.Length];
            for (int i = 0; i < fsmComponents.Length; i++)
            {
                fsms[i] = new PlayMakerFSMData(fsmComponents[i]);
            }
            counterObject = new CounterObjectData(value.GetComponent<CounterObject>());
        }

        public void SetValue(GameObject value)
        {
            if (value == null)
                return;

            isActiveSelf = value.activeSelf;
            Behaviour[] behaviours = value.GetComponents<Behaviour>();
            componentEnalbes = new bool[behaviours.Length];
            for (int i = 0; i < behaviours.Length; i++)
            {
                componentEnalbes[i] = behaviours[i].enabled;
            }
            // Unlike the constructor, this reuses and refreshes the transform, animator and
            // counter records, while the FSM array is replaced with new records sized to the
            // current FSM count.
            transform.SetValue(value.transform);
            animator.SetValue(value.GetComponent<Animator>());
            PlayMakerFSM[] fsmComponents = value.GetComponents<PlayMakerFSM>();
            fsms = new PlayMakerFSMData[fsmComponents.Length];
            for (int i = 0; i < fsmComponents.Length; i++)
            {
                fsms[i] = new PlayMakerFSMData(fsmComponents[i]);
            }
            counterObject.SetValue(value.GetComponent<CounterObject>());
        }

        /// <summary>
        /// Activation is restored first. Behaviour enables are applied last, after the counter and
        /// FSM data.
        /// </summary>
        public void GetValue(GameObject gameObject)
        {
            if (gameObject == null)
                return;

            gameObject.SetActive(isActiveSelf);
            transform.GetValue(gameObject.transform);
            animator.GetValue(gameObject.GetComponent<Animator>());
            // Counter data goes before the FSMs, so a restored state's actions read the loaded
            // phases and waypoint progress.
            counterObject.GetValue(gameObject.GetComponent<CounterObject>());
            // Every stored FSM record is handed to every PlayMakerFSM on the object, and
            // PlayMakerFSMData.GetValue decides what each record does with a given FSM.
            foreach (var fsm in gameObject.GetComponents<PlayMakerFSM>())
            {
                foreach (var fsmData in fsms)
                {
                    fsmData.GetValue(fsm);
                }
            }
            Behaviour[] behaviours = gameObject.GetComponents<Behaviour>();
            // The shorter of the two lengths bounds the loop, so a count change since capture
            // never indexes past either array, and any extra behaviours keep their current state.
            for (int i = 0; i < Mathf.Min(componentEnalbes.Length,behaviours.Length); i++)
            {
                behaviours[i].enabled = componentEnalbes[i];
            }
        }
    }
}

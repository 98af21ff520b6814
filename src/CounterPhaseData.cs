/*
 * Snapshots a CounterPhase's name, progress percent, last state-name hash and normalized time in a
 * serializable form. It copies them back only onto a phase with the same name, so a snapshot
 * cannot overwrite a different phase.
 */
using UnityEngine;
using System;

namespace Clock
{
    [Serializable]
    internal class CounterPhaseData
    {
        public string name;
        public float percent;
        public int lastStateNameHash;
        public float lastNormalizedTime;

        public CounterPhaseData(CounterPhase value)
        {
            SetValue(value);
        }

        public void SetValue(CounterPhase value)
        {
            if (value == null) return; 
            this.name = value.name;
            this.percent = value.percent;
            this.lastStateNameHash = value.lastStateNameHash;
            this.lastNormalizedTime = value.lastNormalizedTime;
        }

        public void GetValue(CounterPhase phase)
        {
            if (phase == null) return;
            // A name mismatch leaves the phase untouched instead of failing.
            if (phase.name == this.name)
            {
                phase.percent = this.percent;
                phase.lastStateNameHash = this.lastStateNameHash;
                phase.lastNormalizedTime = this.lastNormalizedTime;
            }
        }
    }
}

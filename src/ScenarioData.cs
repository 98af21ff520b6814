/*
 * Stores a CounterObject's phases, motion entries, optional talk state and play/rewind lock flags
 * as serializable arrays and data objects, and can restore them onto a CounterObject. SetValue
 * builds one data object per list item, and a talk snapshot only when talk storage exists.
 * GetValue reverses this: it resolves phases by name through FindPrestorePhase and refills them in
 * saved order. It recreates motion and talk entries as fresh objects, so restoring replaces the
 * object's lists instead of merging into them.
 */
using UnityEngine;
using System;

namespace Clock
{
    [Serializable]
    internal class NPCAnimMotionStorageData
    {
        public string stateName;
        public int wayPointIndex;
        public float bezierPercent;

        public NPCAnimMotionStorageData(NPCAnimMotionStorage value)
        {
            SetValue(value);
        }

        /// <summary>
        /// The value must not be null, because its fields are read without a check.
        /// </summary>
        public void SetValue(NPCAnimMotionStorage value)
        {
            this.stateName = value.stateName;
            this.wayPointIndex = value.wayPointIndex;
            this.bezierPercent = value.bezierPercent;
        }
    }

    [Serializable]
    internal class NPCTalkStorageData
    {
        public string talkContent;
        public int fontSize;
        public float talkPercent;
        public float bubbleAlpha;
        public Vector2Data bubbleSize;
        public Vector3Data bubbleOffset;
        public string stateName;

        public NPCTalkStorageData(NPCTalkStorage value)
        {
            SetValue(value);
        }

        /// <summary>
        /// bubbleSize and bubbleOffset are value copies, written into through their own SetValue.
        /// </summary>
        public void SetValue(NPCTalkStorage value)
        {
            this.talkContent = value.talkContent;
            this.fontSize = value.fontSize;
            this.talkPercent = value.talkPercent;
            this.bubbleAlpha = value.bubbleAlpha;
            this.bubbleSize.SetValue(value.bubbleSize);
            this.bubbleOffset.SetValue(value.bubbleOffset);
            this.stateName = value.stateName;
        }
    }

    [Serializable]
    internal class CounterObjectData
    {
        public CounterPhaseData[] phases;
        public NPCAnimMotionStorageData[] animMotionStorageData;
        public NPCTalkStorageData talkStorageData;
        public bool isPlayLocked;
        public bool isRewindLocked;

        public CounterObjectData(CounterObject value)
        {
            SetValue(value);
        }

        public void SetValue(CounterObject value)
        {
            if (value == null) return;
            // Arrays are sized from the live lists, so an empty list gives an empty array rather
            // than null; value.phases and value.npcAnimMotionStorage must themselves be non-null.
            this.phases = new CounterPhaseData[value.phases.Count];
            for (int i = 0; i < phases.Length; i++)
            {
                this.phases[i] = new CounterPhaseData(value.phases[i]);
            }

            this.animMotionStorageData = new NPCAnimMotionStorageData[value.npcAnimMotionStorage.Count];
            for (int i = 0; i < animMotionStorageData.Length; i++)
            {
                this.animMotionStorageData[i] = new NPCAnimMotionStorageData(value.npcAnimMotionStorage[i]);
            }

            if (value.npcTalkStorage != null)
            {
                this.talkStorageData = new NPCTalkStorageData(value.npcTalkStorage);
            }
            else
            {
                // Set explicitly so that calling SetValue again on a reused instance drops a talk
                // snapshot taken earlier; GetValue reads null as no talk storage.
                this.talkStorageData = null;
            }
            this.isPlayLocked = value.isPlayLocked;
            this.isRewindLocked = value.isRewindLocked;
        }

        public void GetValue(CounterObject counterObject)
        {
            if (counterObject == null) return;
            // Runs before the loop, which Adds each restored phase to counterObject.phases in
            // saved array order.
            counterObject.ClearPhase();
            if (phases != null)
            {
                CounterPhase target;
                for (int i = 0; i < phases.Length; i++)
                {
                    // The phase object comes from the counter object's own lookup by saved name;
                    // CounterPhaseData.GetValue then copies progress only when the names match,
                    // and does nothing for a null target.
                    target = counterObject.FindPrestorePhase(this.phases[i].name);
                    this.phases[i].GetValue(target);
                    counterObject.phases.Add(target);
                }
            }
            // Motion entries are not matched to existing ones: the list is emptied and rebuilt as
            // new objects, so three saved entries give exactly three new list items.
            counterObject.npcAnimMotionStorage.Clear();
            if (this.animMotionStorageData != null)
            {
                NPCAnimMotionStorage target;
                for (int i = 0; i < this.animMotionStorageData.Length; i++)
                {
                    target = new NPCAnimMotionStorage();
                    target.stateName = this.animMotionStorageData[i].stateName;
                    target.wayPointIndex = this.animMotionStorageData[i].wayPointIndex;
                    target.bezierPercent = this.animMotionStorageData[i].bezierPercent;
                    counterObject.npcAnimMotionStorage.Add(target);
                }
            }
            if (this.talkStorageData != null)
            {
                // A new NPCTalkStorage is created instead of updating any existing one, and the
                // stored vector data is converted back with ToVector3 and ToVector2.
                counterObject.npcTalkStorage = new NPCTalkStorage();
                counterObject.npcTalkStorage.talkContent = this.talkStorageData.talkContent;
                counterObject.npcTalkStorage.fontSize = this.talkStorageData.fontSize;
                counterObject.npcTalkStorage.talkPercent = this.talkStorageData.talkPercent;
                counterObject.npcTalkStorage.bubbleAlpha = this.talkStorageData.bubbleAlpha;
                counterObject.npcTalkStorage.bubbleOffset = this.talkStorageData.bubbleOffset.ToVector3();
                counterObject.npcTalkStorage.bubbleSize = this.talkStorageData.bubbleSize.ToVector2();
                counterObject.npcTalkStorage.stateName= this.talkStorageData.stateName;
            }
            else
            {
                counterObject.npcTalkStorage = null;
            }
            // Lock flags are copied unconditionally, so they match the snapshot.
            counterObject.isPlayLocked = this.isPlayLocked;
            counterObject.isRewindLocked = this.isRewindLocked;
        }
    }
}

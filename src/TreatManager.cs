/*
 * In the editor, sets the PlayMaker global int Time Recover to 0 or 1 during Awake, chosen by
 * type.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace Clock
{
    public class TreatManager : MonoBehaviour
    {
        public StartType type = StartType.Normal;
        void Awake()
        {
            // When Helper.isUsingEditor is false, the global variable is left untouched.
            if (Helper.isUsingEditor)
            {
                switch (type)
                {
                    case StartType.Normal:
                        FsmVariables.GlobalVariables.FindFsmInt("Time Recover").Value = 0;
                        break;
                    case StartType.TimeRecovered:
                        FsmVariables.GlobalVariables.FindFsmInt("Time Recover").Value = 1;
                        break;
                }
            }
        }

        public enum StartType
        {
            Normal,
            TimeRecovered,
        }
    }
}

/*
 * Plain value pairing a text string with an integer start index.
 */
using UnityEngine;


namespace Clock.Actions
{
    /// <summary>
    /// 说话结构体
    /// </summary>
    public struct SpeakingInfo
    {
        public string text;
        public int startIndex;
    }
}

/*
 * A two-value side enum plus a serializable struct of offset, side and an init flag.
 */
using UnityEngine;

namespace Clock
{
    public enum CliffDir
    {
        Left,
        Right
    }

    [System.Serializable]
    public struct CliffPointInfo
    {
        public Vector2 offset;
        public CliffDir dir;
        public bool isInited;
    }

}

/*
 * Snapshots a Transform's local position, euler angles and scale, and writes them back; the values
 * are parent-relative, so the restored place depends on the parent.
 */
using System;
using UnityEngine;

namespace Clock
{
    /// <summary>
    /// Serializable copy of a Transform's local position, euler angles and scale.
    /// </summary>
    [Serializable]
    internal class TransformData
    {
        public Vector3Data localPosition;
        public Vector3Data localEulerAngles;
        public Vector3Data localScale;

        public TransformData(Transform value)
        {
            SetValue(value);
        }

        public void SetValue(Transform value)
        {
            // localPosition is a struct field, so SetValue changes it in place rather than a copy.
            localPosition.SetValue(value.localPosition);
            localEulerAngles.SetValue(value.localEulerAngles);
            localScale.SetValue(value.localScale);
        }

        public void GetValue(Transform transform)
        {
            transform.localPosition = localPosition.ToVector3();
            transform.localEulerAngles = localEulerAngles.ToVector3();
            transform.localScale = localScale.ToVector3();
        }
    }
}

/*
 * Two plain structs keep a vector's components as public floats for serializing; SetValue copies a
 * vector in, and ToVector2 or ToVector3 builds a new one out.
 */
using System;
using UnityEngine;

namespace Clock
{
    /// <summary>
    /// Plain serializable copies of Unity vectors for the save file.
    /// </summary>
    [Serializable]
    internal struct Vector2Data
    {
        public float x;
        public float y;

        /// <summary>
        /// A struct method, so it changes the variable or field it is called on.
        /// </summary>
        public void SetValue(Vector2 value)
        {
            x = value.x;
            y = value.y;
        }

        public Vector2 ToVector2()
        {
            return new Vector2(x, y);
        }
    }

    [Serializable]
    internal struct Vector3Data
    {
        public float x;
        public float y;
        public float z;

        public void SetValue(Vector3 value)
        {
            x = value.x;
            y = value.y;
            z = value.z;
        }

        public Vector3 ToVector3()
        {
            return new Vector3(x, y, z);
        }
    }
}

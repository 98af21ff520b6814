/*
 * Holds a depth step, an auto-manage flag and a sprite exception list for a scene; instance
 * searches the scene on every access and returns null when none exists.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Clock
{
    [AddComponentMenu("Scene/Scene Manager")]
    public class SceneManager : MonoBehaviour
    {
        public float depthStep = 0.01f;

        public bool isAutoManaging = true;
        public List<SpriteRenderer> exceptionList = new List<SpriteRenderer>();

        public static SceneManager instance
        {
            get
            {
                return FindObjectOfType<SceneManager>();
            }
        }
    }
}

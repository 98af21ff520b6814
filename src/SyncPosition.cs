/*
 * Moves this object each frame to a target's position, or to the midpoint of two targets, plus an
 * offset, while locked axes keep their current values. The mode picks whether this happens in
 * Update, LateUpdate or FixedUpdate.
 */
using UnityEngine;


namespace Clock
{
    [ExecuteInEditMode]
    [AddComponentMenu("Scripts/Object/Sync Position")]
    public class SyncPosition : MonoBehaviour
    {
        public enum SyncMode { Normal, Late, Physical }
        public Transform target;
        public Transform seconderyTarget;
        public SyncMode mode = SyncMode.Normal;
        public bool lockX = false;
        public bool lockY = false;
        public bool lockZ = false;
        public Vector3 initOffset = Vector3.zero;

        private bool isOuterOffset;
        private Vector3 _offset;


        /// <summary>
        /// In the editor the offset is the serialized initOffset. In play it is a runtime value,
        /// and setting it marks the value as supplied from outside, so Awake won't replace it with
        /// initOffset when the set comes first.
        /// </summary>
        public Vector3 offset
        {
            get
            {
                if (Helper.isInEditMode)
                {
                    return initOffset;
                }
                return _offset;
            }
            set
            {
                if (Helper.isInEditMode)
                {
                    initOffset = value;
                }
                else
                {
                    _offset = value;
                    isOuterOffset = true;
                }
            }
        }


        void Awake()
        {
            if (!isOuterOffset)
            {
                _offset = initOffset;
            }
        }

        void Update()
        {
            if (mode == SyncMode.Normal)
            {
                DoSyncPosition();
            }
                
        }

        void LateUpdate()
        {
            if (mode == SyncMode.Late)
            {
                DoSyncPosition();
            }
        }

        void FixedUpdate()
        {
            if (mode == SyncMode.Physical)
            {
                DoSyncPosition();
            }
        }

        private void DoSyncPosition()
        {
            if (target == null)
            {
                return;
            }

            var pos = target.position;

            if (seconderyTarget != null)
            {
                // Example: target (0,0,0), second target (2,4,0) and offset (0,1,0) give (1,3,0).
                pos = (pos + seconderyTarget.position) / 2;
            }
            
            pos += offset;

            // A locked axis keeps this object's own coordinate, so the offset on that axis has no
            // effect.
            if (lockX)
            {
                pos.x = transform.position.x;
            }

            if (lockY)
            {
                pos.y = transform.position.y;
            }

            if (lockZ)
            {
                pos.z = transform.position.z;
            }

            transform.position = pos;
        }

    }
}

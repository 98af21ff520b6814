/*
 * Shows or hides each part in partList from one bit of an integer mask, and re-applies every part
 * whenever the mask is set.
 */
using UnityEngine;

namespace Clock
{
    [AddComponentMenu("Scripts/UI/Collection Image")]
    public class CollectionImage : MonoBehaviour
    {
        public GameObject[] partList;

        private int _collectionMask;
        public int collectionMask
        {
            get
            {
                return _collectionMask;
            }
            set
            {
                _collectionMask = value;
                UpdateMask();
            }
        }

        void UpdateMask()
        {
            for (int i = 0; i < partList.Length; i++)
            {
                partList[i].SetActive(ReadCollectionMask(i));
            }
        }

        /// <summary>
        /// The bit at position index decides the part at that index, so a mask of 5 (binary 101)
        /// turns on parts 0 and 2 and turns off the others.
        /// </summary>
        public bool ReadCollectionMask(int index)
        {
            return System.Convert.ToBoolean((1 << index) & collectionMask);
        }
    }
}

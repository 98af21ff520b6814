/*
 * Holds the twelve joint Transforms of a character's arms and legs and maps an IKJointPart value
 * to the matching one; a field left unassigned comes back from GetPart as null.
 */
using UnityEngine;

namespace Clock
{
    /// <summary>
    /// The character's IK joints, one Transform per IKJointPart.
    /// </summary>
    [AddComponentMenu("Scripts/Object/Character IK 2D")]
    public class CharacterIK2D : MonoBehaviour
    {
        /// <summary>
        /// Each limb has an upper joint, a lower joint and an end joint, listed in the same order
        /// as the cases in GetPart.
        /// </summary>
        public Transform leftUpperArm;
        public Transform leftLowerArm;
        public Transform leftHand;
        public Transform rightUpperArm;
        public Transform rightLowerArm;
        public Transform rightHand;
        public Transform leftUpperLeg;
        public Transform leftLowerLeg;
        public Transform leftFoot;
        public Transform rightUpperLeg;
        public Transform rightLowerLeg;
        public Transform rightFoot;

        public Transform GetPart(IKJointPart part)
        {
            switch (part)
            {
                case IKJointPart.LeftUpperArm: return leftUpperArm;
                case IKJointPart.LeftLowerArm: return leftLowerArm;
                case IKJointPart.LeftHand: return leftHand;
                case IKJointPart.RightUpperArm: return rightUpperArm;
                case IKJointPart.RightLowerArm: return rightLowerArm;
                case IKJointPart.RightHand: return rightHand;
                case IKJointPart.LeftUpperLeg: return leftUpperLeg;
                case IKJointPart.LeftLowerLeg: return leftLowerLeg;
                case IKJointPart.LeftFoot: return leftFoot;
                case IKJointPart.RightUpperLeg: return rightUpperLeg;
                case IKJointPart.RightLowerLeg: return rightLowerLeg;
                // RightFoot has no case of its own: it and any value outside the named cases fall
                // to default and return rightFoot.
                default: return rightFoot;
            }
        }
    }
}

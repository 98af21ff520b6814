/*
 * Lists twelve limb joints, three per limb, ordered left arm, right arm, left leg, then right leg,
 * each from upper segment to end.
 */
using UnityEngine;

namespace Clock
{
    /// <summary>
    /// IK控制的关节隐射部分
    /// </summary>
    public enum IKJointPart
    {
        LeftUpperArm,
        LeftLowerArm,
        LeftHand,
        RightUpperArm,
        RightLowerArm,
        RightHand,
        LeftUpperLeg,
        LeftLowerLeg,
        LeftFoot,
        RightUpperLeg,
        RightLowerLeg,
        RightFoot,

    }
}

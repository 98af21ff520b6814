/*
 * Reads the position of one IK joint from the CharacterIK2D component on the chosen object and
 * writes it into a Vector3 variable, either once on entry or every frame when isEveryFrame is set.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Clock.Actions
{
    [Tooltip("Get player IK position")]
    [ActionCategory("Player")]
    public class GetPlayerIKPosition : FsmStateAction
    {
        [RequiredField]
        [Tooltip("Gameobject which have PlayerIK component")]
        public FsmOwnerDefault player;
        [Tooltip("Which part of IK")]
        public IKJointPart part;
        [Tooltip("Translate in local or world space.")]
        public Space space;
        [UIHint(UIHint.Variable)]
        [ActionSection("Storage")]
        [RequiredField]
        public FsmVector3 storePosition;
        /// <summary>
        /// When true the action stays running and refreshes storePosition in OnUpdate; when false
        /// it finishes right after the first read.
        /// </summary>
        public bool isEveryFrame;

        public override void Reset() 
        {
            player = null;
            space = Space.World;
            storePosition = null;
        }

        public override void OnEnter()
        {
            DoGetPlayerIKPosition();

            if(!isEveryFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoGetPlayerIKPosition();
        }

        private void DoGetPlayerIKPosition()
        {
            var character = Fsm.GetOwnerDefaultTarget(player);
            var ik = character.GetComponent<CharacterIK2D>();
            var targetPart = ik.GetPart(part);
            // Space.World takes the joint's world position; any other value, such as Space.Self,
            // takes its localPosition.
            storePosition.Value = space == Space.World ? targetPart.position : targetPart.localPosition;
        }
    }

}

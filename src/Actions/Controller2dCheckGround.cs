/*
 * Asks a CharacterController2D to test for ground against a layer mask built from layer names, and
 * stores whether it hit. The check runs once on entry, or every frame with isEveryFrame.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Clock.Actions
{
	[ActionCategory("Character 2d")]
    [Tooltip("Force a CharacterController2D to check ground.")]
    public class Controller2dCheckGround : FsmStateAction
    {
        [Tooltip("The GameObject to move.")]
        [CheckForComponent(typeof(CharacterController2D))]
        [RequiredField]
        public FsmOwnerDefault gameObject;
        [Tooltip("Restore if hit the ground")]
        [RequiredField]
        [UIHint(UIHint.Variable)]
        public FsmBool storeResult;
        [Tooltip("Name list for layer mask")]
        public FsmString[] layerMasks;
        [Tooltip("Repeat every frame while the state is active.")]
        public bool isEveryFrame;
        /// <summary>
        /// previousGo and controller2d form a cache, so the component is fetched again only when
        /// the resolved target differs from the last one.
        /// </summary>
        private GameObject previousGo;
        private CharacterController2D controller2d; // cached component
        
		public override void Reset()
        {
            gameObject = null;
            isEveryFrame = false;
        }

        public override void OnEnter()
        {
            DoController2dCheckGround();

            if (!isEveryFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoController2dCheckGround();
        }

        private void DoController2dCheckGround()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
            if (go == null)
            {
                // With no target, storeResult is left unchanged.
                return;
            }

            if (go != previousGo)
            {
                controller2d = go.GetComponent<CharacterController2D>();
                previousGo = go;
            }

            // When the target has no CharacterController2D, storeResult keeps its old value.
            if (controller2d != null)
            {
                // The mask is rebuilt from the names on every call, and an empty list gives mask
                // 0. For example, if Ground were layer 8 and Platform layer 9, the mask would be
                // 256 | 512 = 768.
                LayerMask mask = new LayerMask();
                foreach (var maskName in layerMasks)
                {
                    // NameToLayer returns -1 for an unknown name, which is reported and skipped,
                    // as shifting 1 by -1 would set the top bit, layer 31.
                    int layer = LayerMask.NameToLayer(maskName.Value);
                    if (layer < 0)
                    {
                        Debug.LogError(Owner.name + ": no layer named \"" + maskName.Value + "\"");
                        continue;
                    }
                    mask = mask | (1 << layer);
                }

                CharacterController2D.CheckGroundResult checkRes 
                    = controller2d.CheckGround(mask.value, 0f);
                storeResult.Value = checkRes.isHit;
            }
        }
    }
}

/*
 * Turns collisions between two named layers on or off in Physics2D when the state is entered, then
 * finishes; the setting is global and stays after the state exits.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Clock.Actions
{
    [ActionCategory("Physics 2d")]
    [Tooltip("Ignore collision between two layers")]
    public class IgnoreCollisionLayer2d : FsmStateAction
    {
        public FsmString layer1;
        public FsmString layer2;
        public FsmBool ignoreCollision;

        public override void Reset()
        {
            layer1 = null;
            layer2 = null;
            ignoreCollision = null;
        }

        public override void OnEnter()
        {
            // NameToLayer turns each name into a layer index; a name that does not exist gives -1.
            Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer(layer1.Value), LayerMask.NameToLayer(layer2.Value), ignoreCollision.Value);
            Finish();
        }
    }

}

/*
 * Stops any conversation on the owner when the state is entered, hiding NPCTalkProxy talk and
 * stopping a Talker, each only if present, then finishes.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace Clock.Actions
{
    [ActionCategory("Clock")]
    public class HideTalk : FsmStateAction
    {
        [RequiredField]
        public FsmOwnerDefault gameObject;

        public override void Reset()
        {
            gameObject = null;
        }

        public override void OnEnter()
        {
            var owner = Fsm.GetOwnerDefaultTarget(gameObject);

            var npcTalk = owner.GetComponent<NPCTalkProxy>();
            var talker = owner.GetComponent<Talker>();

            // Both checks run independently, so an object with both components gets both calls.
            if( null != npcTalk)
            {
                npcTalk.HideTalk();
            }

            if( null != talker)
            {
                talker.StopTalk();
            }

            Finish();
        }
    }
}

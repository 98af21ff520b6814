/*
 * Swaps the head texture of a CharacterRenderer, keeping the previous one so it can be put back.
 * Without a duration the action finishes on entry; with one, OnUpdate restores the old texture and
 * finishes once elapsed time exceeds it, and OnExit restores it again when resetOnExit is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using HutongGames.PlayMaker;

namespace Clock.Actions
{
    [HutongGames.PlayMaker.ActionCategory("Clock")]
    [HutongGames.PlayMaker.Tooltip("Change any CharacterRenderer's head sprite. CAUTION: this action will NOT finish itself")]
    public class NPCChangeHeadSprite : FsmStateAction
    {
        [RequiredField]
        [CheckForComponent(typeof(CharacterRenderer))]
        public FsmOwnerDefault gameObject;

        [RequiredField]
        public Texture headSprite;

        public bool hasDuration;
        public FsmFloat duration;
        
        [ActionSection("Optional")]
        public bool resetOnExit;
        
        public override void Reset()
        {
            gameObject = null;

            headSprite = null;

            hasDuration = false;

            duration = 0.1f;

            resetOnExit = true;

        }
        Texture oldHeadSprite = null;
        float countingTime = 0;
        CharacterRenderer characterRenderer;
        public override void OnEnter()
        {
            GameObject target = Fsm.GetOwnerDefaultTarget(gameObject);
            characterRenderer = target.GetComponent<CharacterRenderer>();

            // The head is the partList entry at headIndex; its current sprite is saved before it
            // is replaced.
            oldHeadSprite = characterRenderer.partList[characterRenderer.headIndex].sprite;
            characterRenderer.partList[characterRenderer.headIndex].sprite = headSprite;

            if(!hasDuration)
            {
                Finish();
            }
            countingTime = 0f;
        }

        public override void OnUpdate()
        {
            countingTime += Time.deltaTime;
            // Elapsed time must exceed duration, not merely equal it.
            if (hasDuration && countingTime > duration.Value)
            {
                characterRenderer.partList[characterRenderer.headIndex].sprite = oldHeadSprite;
                Finish();
            }
        }

        public override void OnExit()
        {
            // With resetOnExit false and no duration, the new head stays after the state ends.
            if (resetOnExit)
            {
                characterRenderer.partList[characterRenderer.headIndex].sprite = oldHeadSprite;
            }
        }
    }
}

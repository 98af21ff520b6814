using UnityEngine;

namespace Clock
{
    /// <summary>
    /// Drives an NPC's talk bubble along NPCTalk's timeline: preBlankTime hidden, fadingTime
    /// fading in, talkTime revealing the text, blankTimeAfterEnd held, fadingTime fading out.
    /// </summary>
    [AddComponentMenu("")]
    public class NPCTalkProxy : MonoBehaviour
    {
        public TalkBubble talkBubble { get; private set; }

        public string content = string.Empty;
        public int fontSize = 16;
        public float preBlankTime;
        public float fadingTime;
        public float talkTime;
        public float blankTimeAfterEnd;
        public AudioClip talkAudioClip;
        public float audioPitch = 1f;

        public float curTime;
        public bool isTalking;
        public bool isContinuelyTalking;

        float totalTime
        {
            get { return preBlankTime + 2 * fadingTime + talkTime + blankTimeAfterEnd; }
        }

        /// <summary>
        /// One bubble per talker, made from the Resources prefab as Talker does, following it.
        /// </summary>
        void Awake()
        {
            GameObject bubble = Instantiate(Resources.Load<GameObject>("Prefabs/_TalkBubble"));
            bubble.name = "_" + gameObject.name + "'s TalkBubble";
            talkBubble = bubble.GetComponent<TalkBubble>();
            talkBubble.talker = gameObject;
        }

        /// <summary>
        /// After a state left with continueOnExit the talk goes on by itself until its timeline
        /// ends at either side.
        /// </summary>
        void Update()
        {
            if (!isContinuelyTalking || isTalking)
                return;

            curTime += audioPitch * Time.deltaTime;
            UpdateTalk();
            if (curTime >= totalTime || curTime <= 0)
            {
                isContinuelyTalking = false;
            }
        }

        /// <summary>
        /// Shows curTime on the timeline. Example: preBlankTime 0, fadingTime 0.2, talkTime 1 at
        /// curTime 0.7 gives alpha 1 and half the text shown.
        /// </summary>
        public void UpdateTalk()
        {
            float fadeInEnd = preBlankTime + fadingTime;
            float talkEnd = fadeInEnd + talkTime;
            float fadeOutBegin = talkEnd + blankTimeAfterEnd;

            talkBubble.content = content;
            talkBubble.fontSize = fontSize;
            talkBubble.audioClip = talkAudioClip;

            if (curTime < fadeInEnd)
                talkBubble.shownPercent = 0f;
            else if (curTime < talkEnd)
                talkBubble.shownPercent = (curTime - fadeInEnd) / talkTime;
            else
                talkBubble.shownPercent = 1f;

            // Each division is reached only when its span is longer than zero.
            if (curTime < preBlankTime)
                talkBubble.alpha = 0f;
            else if (curTime < fadeInEnd)
                talkBubble.alpha = (curTime - preBlankTime) / fadingTime;
            else if (curTime <= fadeOutBegin)
                talkBubble.alpha = 1f;
            else if (curTime < totalTime)
                talkBubble.alpha = (totalTime - curTime) / fadingTime;
            else
                talkBubble.alpha = 0f;
        }

        /// <summary>
        /// Hides the bubble at once and stops a talk going on by itself.
        /// </summary>
        public void HideTalk()
        {
            isContinuelyTalking = false;
            talkBubble.alpha = 0f;
        }
    }
}

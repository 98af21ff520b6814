/*
 * Shows a speech bubble over the object. A bubble instance is created from a Resources prefab in
 * Awake, and while isTalking is set, Update moves it through fade-in, text reveal, a hold and
 * fade-out. During the reveal it alternates speaking and normal textures on the
 * CharacterRenderer's head part and on an optional extra part. It restores the normal ones when
 * the text finishes or when StopTalk runs mid-reveal. Talk restarts the sequence. On each talking
 * frame the bubble takes its sorting from the CharacterRenderer and its size and offset from this
 * component.
 */
using System;
using UnityEngine;

namespace Clock
{
    [AddComponentMenu("Scripts/Object/Talker")]
    public class Talker : MonoBehaviour
    {
        public enum TalkState { FadeIn, Showing, Last, FadeOut }
        public Vector2 size = new Vector2(1.5f, 1.2f);
        public Vector3 offset = Vector3.up * 1.2f;
        public float wordsPerSecond = 20.0f;
        public float lastTime = 2.0f;
        public float fadeTime = 0.2f;
        public float blinkPeriod = 0.1f;
        /// <summary>
        /// speakHead and normalHead alternate on the part at characterRenderer.headIndex, and the
        /// extra pair alternates on the part at extraTexIndex.
        /// </summary>
        [HideInInspector]
        public Texture normalHead;
        [HideInInspector]
        public Texture speakHead;
        [HideInInspector]
        public int extraTexIndex;
        [HideInInspector]
        public Texture extraNormalTex;
        [HideInInspector]
        public Texture extraSpeakTex;

        public TalkState currentState { get; private set; }
        public GameObject talkBubbleGameObject { get; set; }
        /// <summary>
        /// Looks the component up on every access and returns null while no bubble object is set.
        /// </summary>
        public TalkBubble talkBubble
        {
            get
            {
                if (talkBubbleGameObject == null)
                {
                    return null;
                }

                return talkBubbleGameObject.GetComponent<TalkBubble>();
            }
        }

        /// <summary>
        /// Loads the prefab from Resources on each access; only Awake reads it.
        /// </summary>
        protected GameObject talkBubblePrefab
        {
            get
            {
                return Resources.Load<GameObject>("Prefabs/_TalkBubble");
            }
        }

        public bool isTalking { get; set; }
        public float percent
        {
            get
            {
                if (talkBubble != null)
                {
                    return talkBubble.shownPercent;
                }

                return 0.0f;
            }
        }
        
        private CharacterRenderer characterRenderer;
        private float curTime;


        protected void Awake()
        {
            // Created in Awake so the bubble exists before Start or any early Talk call uses it.
            talkBubbleGameObject = Instantiate(talkBubblePrefab);
            talkBubbleGameObject.name = "_" + gameObject.name + "'s TalkBubble";
            talkBubble.talker = gameObject;
        }

        protected void Start()
        {
            // A Talk called before Start keeps its text.
            if (!isTalking)
            {
                talkBubble.content = string.Empty;
            }
            talkBubble.shownPercent = 0.0f;
            talkBubble.alpha = 0.0f;
            talkBubble.size = size;
            talkBubble.offset = offset;
            talkBubble.alignment = TalkBubble.Alignment.BottomMiddle;
            characterRenderer = GetComponent<CharacterRenderer>();
        }

        protected void Update()
        {
            if (isTalking)
            {
                talkBubble.sortingLayerName = GetComponent<CharacterRenderer>().sortingLayerName;
                talkBubble.sortingOrder = GetComponent<CharacterRenderer>().sortingOrder;
                talkBubble.size = size;
                talkBubble.offset = offset;

                switch (currentState)
                {
                    case TalkState.FadeIn:
                        {
                            // Alpha is taken before curTime advances, so the first fade-in frame
                            // shows alpha 0; with fadeTime 0.2 the bubble becomes fully opaque
                            // once 0.2 s have accumulated.
                            talkBubble.alpha = Mathf.Clamp01(curTime / fadeTime);
                            curTime += Time.deltaTime;

                            if (talkBubble.alpha >= 1.0f)
                            {
                                // Each state change resets curTime, so each state times from zero.
                                currentState = TalkState.Showing;
                                curTime = 0.0f;
                            }
                            break;
                        }
                    case TalkState.Showing:
                        {
                            // Each frame adds wordsPerSecond * deltaTime divided by the length of
                            // fixedContent: 20 per second over 40 characters adds 0.5 per second,
                            // so the reveal takes about 2 s.
                            talkBubble.shownPercent += Mathf.Clamp01(wordsPerSecond * Time.deltaTime / talkBubble.fixedContent.Length);

                            if (normalHead != null && speakHead != null && characterRenderer != null && blinkPeriod != 0)
                            {
                                // The mouth toggles every blinkPeriod: with 0.1, curTime in [0,
                                // 0.1) shows speakHead, [0.1, 0.2) shows normalHead, and so on.
                                if ((int)(curTime / blinkPeriod) % 2 == 0)
                                {
                                    characterRenderer.partList[characterRenderer.headIndex].sprite = speakHead;
                                }
                                else
                                {
                                    characterRenderer.partList[characterRenderer.headIndex].sprite = normalHead;
                                }
                            }

                        
                            bool changed = false;

                            // The extra part is animated only when its index lies inside partList;
                            // changed records this, so the finish step below restores the extra
                            // part only in that case.
                            if (extraNormalTex != null && extraSpeakTex != null
                                && characterRenderer != null && blinkPeriod != 0 && extraTexIndex >= 0 && extraTexIndex < characterRenderer.partList.Length)
                            {
                                if ((int)(curTime / blinkPeriod) % 2 == 0)
                                {
                                    characterRenderer.partList[extraTexIndex].sprite = extraSpeakTex;
                                }
                                else
                                {
                                    characterRenderer.partList[extraTexIndex].sprite = extraNormalTex;
                                }
                            
                                changed = true;
                            }


                            curTime += Time.deltaTime;

                            if (talkBubble.shownPercent >= 1.0f)
                            {
                                currentState = TalkState.Last;
                                curTime = 0.0f;
                                // Restores the closed mouth once the text is fully shown; the head
                                // and the extra part are restored only if they were animated.
                                if (normalHead != null && speakHead != null && characterRenderer != null && blinkPeriod != 0)
                                {
                                    characterRenderer.partList[characterRenderer.headIndex].sprite = normalHead;
                                }

                                if (changed)
                                {
                                    characterRenderer.partList[extraTexIndex].sprite = extraNormalTex;
                                }
                            }
                            break;
                        }
                    // Holds the fully shown text for lastTime seconds before fading out.
                    case TalkState.Last:
                        {
                            curTime += Time.deltaTime;

                            if (curTime >= lastTime)
                            {
                                currentState = TalkState.FadeOut;
                                curTime = 0.0f;
                            }
                            break;
                        }
                    case TalkState.FadeOut:
                        {
                            curTime += Time.deltaTime;
                            talkBubble.alpha = Mathf.Clamp01(1.0f - curTime / fadeTime);

                            if (talkBubble.alpha <= 0.0f)
                            {
                                // Fading out ends talking, but currentState stays FadeOut until
                                // the next Talk.
                                isTalking = false;
                            }
                            break;
                        }
                    default:
                        break;
                }

                // Runs the bubble's Update methods right after the values above are written.
                talkBubble.SendMessage("Update");
            }
        }

        /// <summary>
        /// Hides the bubble but leaves isTalking unchanged.
        /// </summary>
        protected void OnDisable()
        {
            if (talkBubble != null)
            {
                talkBubble.alpha = 0.0f;
            }
        }

        /// <summary>
        /// Can be called while already talking; it restarts at fade-in with the new content and an
        /// empty reveal.
        /// </summary>
        public void Talk(string content)
        {
            curTime = 0.0f;
            currentState = TalkState.FadeIn;
            talkBubble.content = content;
            talkBubble.shownPercent = 0.0f;
            talkBubble.alpha = 0.0f;
            isTalking = true;
        }

        public void StopTalk()
        {
            // Stopped while revealing, the head and the extra part get the closed mouth back as
            // when the text is fully shown.
            if (isTalking && currentState == TalkState.Showing && characterRenderer != null && blinkPeriod != 0)
            {
                if (normalHead != null && speakHead != null)
                {
                    characterRenderer.partList[characterRenderer.headIndex].sprite = normalHead;
                }

                if (extraNormalTex != null && extraSpeakTex != null && extraTexIndex >= 0 && extraTexIndex < characterRenderer.partList.Length)
                {
                    characterRenderer.partList[extraTexIndex].sprite = extraNormalTex;
                }
            }
            // Hides the bubble at once, with no fade-out.
            isTalking = false;
            talkBubble.alpha = 0.0f;
        }
    }
}

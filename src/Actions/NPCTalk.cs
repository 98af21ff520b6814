/*
 * Drives a speech bubble on a talker through an NPCTalkProxy component that is found or added on
 * that object and outlives the action. OnEnter copies the bubble settings into the proxy and picks
 * a start time. Each update runs DoTalk, which advances or reads that time and pushes it to the
 * proxy, and OnExit runs one last DoTalk if none ran this frame. Time either runs on its own,
 * scaled by speed so that negative values play backwards, or is read from a CounterObject phase.
 * Finishing sends finishEvent, and crossing the percent mark sends percentEvent.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;

namespace Clock.Actions
{
    [ActionCategory("Clock")]
    [Tooltip("NPC talk action, make sure this action is after NPCAnimMotion if exist")]
    public class NPCTalk : FsmStateAction
    {
        public NPCTalk()
        {
        }

        public enum TalkType
        {
            Seperated,
            InPhase,
            InState
        }

        [Tooltip("Who is talking?")]
        [RequiredField]
        public FsmOwnerDefault talker;

        [RequiredField]
        [UIHint(UIHint.TextArea)]
        [Tooltip("Talk content")]
        public FsmString talkContent;

        public FsmInt fontSize;

        [Tooltip("Talk state name, the pair of play/rewind should have same state name")]
        public FsmString talkStateName;

        [Tooltip("Bubble size")]
        public FsmVector2 size;

        [Tooltip("Bubble offset from talker")]
        public FsmVector3 offset;

        public TalkType type;

        [Tooltip("Total talk time")]
        public FsmFloat talkTime;

        [Tooltip("Letter showing speed")]
        public FsmFloat letterPerSecond;

        [Tooltip("Time before bubble can be seen")]
        public FsmFloat preBlankTime;

        [Tooltip("Time of bubble fading in or out")]
        public FsmFloat fadingTime;

        [Tooltip("Time of the context showing after it is completely showing")]
        public FsmFloat blankTimeAfterEnd;

        [Tooltip("Time after talk bubble fade out")]
        public FsmFloat postBlankTime;

        [ActionSection("Storage")]
        public FsmFloat initTime;

        [UIHint(UIHint.Variable)]
        public FsmFloat storeTime;

        [ActionSection("Event")]
        public FsmEventTarget eventTarget;
        [Tooltip("Event to send when the speaking is finished.")]
        public FsmEvent finishEvent;
        public FsmEvent percentEvent;
        [HasFloatSlider(0,1)]
        public float percent;

        [ActionSection("Sprite")]
        public bool useSpeakFace;
        public FsmTexture normalFace;
        public FsmTexture speakFace;
        public FsmFloat blinkPeriod;

        [ActionSection("Audio")]
        [ObjectType(typeof(AudioClip))]
        public FsmObject talkAudioClip;

        [ActionSection("Optional")]
        public bool hideOnExit;
        public bool continueOnExit;
        public bool syncPhase;
        [Tooltip("Use to determine weather talk normally or rewind")]
        public FsmFloat speed;

        public bool isOneFrame;

        /// <summary>
        /// Shared with any other NPCTalk on the same talker, since Awake reuses an existing proxy;
        /// the content and curTime it stores let a later talk resume.
        /// </summary>
        private NPCTalkProxy _proxy;

        /// <summary>
        /// Full bubble timeline in seconds. With the Reset defaults of 0 pre-blank, 0.2 fading, 0
        /// blank after end and 1 talk time it is 0 + 0.4 + 0 + 1 = 1.4. postBlankTime does not
        /// enter it.
        /// </summary>
        public float totalTime { get { return (preBlankTime.Value + 2 * fadingTime.Value + blankTimeAfterEnd.Value + talkTime.Value); } }
        public float curTime { private set; get; }
        private float startTime;
        private int lastFrameCount;
        public bool isFirstFrame;

        public override void Awake()
        {
            // Runs only at play time. The proxy is found or added once per action, and every later
            // call assumes it exists.
            if (!Helper.isInEditMode)
            {
                GameObject go = Fsm.GetOwnerDefaultTarget(talker);
                _proxy = go.GetComponent<NPCTalkProxy>();
                if (_proxy==null)
                {
                    _proxy = go.AddComponent<NPCTalkProxy>();
                }
            }
        }

        public override void Reset()
        {
            talker = null;
            talkContent = string.Empty;
            fontSize = 16;
            size = new Vector2(3f,2f);
            offset = new Vector3(0,1f);
            type = TalkType.Seperated;
            talkTime = 1.0f;
            letterPerSecond = 0f;
            preBlankTime = 0f;
            fadingTime = 0.2f;
            blankTimeAfterEnd = 0f;
            initTime = new FsmFloat() { UseVariable = true };
            finishEvent = null;

            blinkPeriod = 0.1f;

            syncPhase = false;
            speed = 1f;

            hideOnExit = false;

            isOneFrame = false;
        }

        public override void OnEnter()
        {
            _proxy.talkBubble.size = size.Value;
            _proxy.talkBubble.offset = offset.Value;
            // Must be taken before content is overwritten below, because it decides whether a
            // Seperated talk may resume from the proxy's stored time.
            bool contentChanged = _proxy.content != talkContent.Value;

            if (talkContent.UseVariable && letterPerSecond.Value != 0)
            {
                // With variable text the duration comes from its length, e.g. 30 letters at 15 per
                // second gives 2 seconds. The default letterPerSecond of 0 keeps the given talkTime.
                talkTime.Value = talkContent.Value.Length / letterPerSecond.Value;
            }
            if (!fontSize.IsNone)
            {
                _proxy.fontSize = fontSize.Value;
            }
            _proxy.content = talkContent.Value;
            _proxy.preBlankTime = preBlankTime.Value;
            _proxy.fadingTime = fadingTime.Value;
            _proxy.talkTime = talkTime.Value;
            _proxy.blankTimeAfterEnd = blankTimeAfterEnd.Value;
            _proxy.talkAudioClip = talkAudioClip.Value as AudioClip;
            _proxy.audioPitch = speed.Value;

            // Marks DoTalk as already run this frame, so OnExit does not repeat it when the state
            // is left in the same frame.
            lastFrameCount = Time.frameCount;
            isFirstFrame = true;

            CounterObject counter = Fsm.GetOwnerDefaultTarget(talker).GetComponent<CounterObject>();
            // The first match wins: an explicit initTime for Seperated talks, then a phase sync,
            // then resuming the proxy's time when the content is unchanged, and finally the start
            // or end of the timeline depending on the sign of speed.
            if (type==TalkType.Seperated && !initTime.IsNone)
            {
                curTime = initTime.Value;                
            }
            else if (syncPhase && counter != null)
            {
                // The counter's direction follows speed only for this read and DoTalk, and is then
                // restored so the counter keeps its own direction afterwards.
                bool lastDirection = counter.topPhase.isReverseCounting;
                counter.topPhase.isReverseCounting = speed.Value < 0;
                curTime = counter.topPhase.statePercent * counter.topPhase.statePeriod;
                DoTalk();
                counter.topPhase.isReverseCounting = lastDirection;
            }
            else if (type==TalkType.Seperated && !contentChanged)
            {
                curTime = _proxy.curTime;
            }
            else if (Mathf.Sign(speed.Value)>0)
            {
                // Mathf.Sign returns 1 for 0, so a zero speed also starts at the beginning.
                curTime = 0;
            }
            else
            {
                curTime = totalTime;
            }            
        }

        public override void OnUpdate()
        {
            if (isFirstFrame)
            {
                // The proxy is marked as talking on the first update rather than in OnEnter.
                _proxy.isTalking = true;
                isFirstFrame = false;
            }
            DoTalk();

            // One-frame mode finishes and runs the exit steps right after the single DoTalk.
            // Because lastFrameCount now equals the frame count, that OnExit does not call DoTalk
            // again.
            if (isOneFrame)
            {
                Finish();
                OnExit();
            }
        }

        public override void OnExit()
        {
            // Replays DoTalk only when no DoTalk has run in this frame, so the bubble shows the
            // final frame's time without advancing twice.
            if (lastFrameCount<Time.frameCount)
            {
                DoTalk();
            }
            _proxy.isTalking = false;
            _proxy.isContinuelyTalking = continueOnExit;
            if (hideOnExit && _proxy.talkBubble!=null)
            {
                _proxy.HideTalk();
            }
        }

        void DoTalk()
        {
            CounterObject counter = Fsm.GetOwnerDefaultTarget(talker).GetComponent<CounterObject>();
            // InPhase and InState overwrite curTime from the counter's top phase on each call.
            // Without a CounterObject they keep the time set in OnEnter.
            if (counter && type!=TalkType.Seperated)
            {
                switch (type)
                {
                    case TalkType.InPhase:
                        curTime = counter.topPhase.percent * counter.topPhase.totalPeriod;
                        break;
                    case TalkType.InState:
                        curTime = counter.topPhase.statePercent * counter.topPhase.statePeriod;
                        break;
                }
            }
            // 记录percent值看看是否发送单帧事件
            bool sendSingalFrameEvent = false;
            // Only Seperated talks advance their own time and can raise percentEvent. The event
            // fires when the percent mark lies between the fractions before and after the step,
            // which makes the product zero or negative. With totalTime 1.4, percent 0.5 and a step
            // from 0.68 to 0.716, the fractions 0.486 and 0.511 straddle 0.5.
            if (type==TalkType.Seperated)
            {
                float curPercent = curTime / totalTime;
                curTime += speed.Value * Time.deltaTime;
                float nextPercent = curTime / totalTime;
                sendSingalFrameEvent = ((nextPercent - percent) * (curPercent - percent) <= 0);
            }
            // 更新RT窗口中的对话和对话框
            _proxy.curTime = curTime;
            _proxy.UpdateTalk();
            storeTime.Value = curTime;

            if (useSpeakFace)
            {
                CharacterRenderer face = Fsm.GetOwnerDefaultTarget(talker).GetComponent<CharacterRenderer>();
                // The face alternates only between the end of fade-in and the start of fade-out,
                // flipping each blinkPeriod and starting with the speak face. With fade-in ending
                // at 0.2 and blinkPeriod 0.1, a time of 0.35 gives period 1, so the normal face
                // shows.
                float curFadeInEndTime = preBlankTime.Value + fadingTime.Value;
                float curFadeOutBeginTime = totalTime - fadingTime.Value - blankTimeAfterEnd.Value;
                if (curTime < curFadeInEndTime || curTime > curFadeOutBeginTime)
                {
                    face.ChangeFace(normalFace.Value);
                }
                else
                {
                    int periodCount = (int)((curTime - curFadeInEndTime) / blinkPeriod.Value);
                    if (periodCount % 2 == 0)
                    {
                        face.ChangeFace(speakFace.Value);
                    }
                    else
                    {
                        face.ChangeFace(normalFace.Value);
                    }
                }
            }

            bool isFinished = false;
            switch (type)
            {
                case TalkType.InPhase:
                case TalkType.InState:
                    // A forward talk ends once time reaches totalTime and a backward one once it
                    // reaches 0; a zero speed counts as forward.
                    isFinished = Mathf.Sign(speed.Value) > 0 && curTime >= totalTime || Mathf.Sign(speed.Value) < 0 && curTime <= 0;
                    break;
                case TalkType.Seperated:
                    isFinished = Mathf.Sign(speed.Value) > 0 && curTime >= totalTime || Mathf.Sign(speed.Value)<0 && curTime <= 0;
                    break;
            }
            if (isFinished)
            {
                // Sending the event and finishing does not end this call, so the phase sync and
                // percent event below still run.
                Fsm.Event(eventTarget, finishEvent);
                _proxy.isTalking = false;
                base.Finish();
            }

            // Hands this action to the counter's SyncPhase on every step of a self-timed talk.
            if (syncPhase && type==TalkType.Seperated && counter!=null)
            {
                counter.SyncPhase(this);
            }

            if (sendSingalFrameEvent)
            {
                Fsm.Event(eventTarget, percentEvent);
            }
            // Recorded so that OnExit can tell whether it must replay DoTalk.
            lastFrameCount = Time.frameCount;
        }
    }
}

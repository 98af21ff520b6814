/*
 * Tests NPCTalk, which shows a line in a talk bubble over a timeline of fade-in, letter-by-letter
 * reveal and fade-out, and sends a percent event and a finish event. The bubble is reached through
 * the NPCTalkProxy on the NPC, and the tests read its text and alpha after stepping. A plain talk
 * keeps its own time, InPhase and InState talks take their time from a CounterObject phase, and
 * syncPhase writes the talk's time back into the phase.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Clock.Actions;
using Xunit;

namespace Clock.Tests.Jobs
{
    public class NPCTalkTests : SceneTest
    {
        /// <summary>
        /// U+3000, the full-width space, is what each letter not yet revealed shows as, while
        /// ordinary spaces stay as they are.
        /// </summary>
        const string H = "\u3000";

        // Timeline with the defaults: fade in 0..0.2, reveal 0.2..1.2, fade out 1.2..1.4.
        static NPCTalk AddTalk(FsmState s, string content, float speed = 1f, float percent = 0f)
        {
            var t = s.AddAction<NPCTalk>();
            t.talkContent = content;
            t.talkStateName = "talk";
            t.speed = speed;
            t.percent = percent;
            // DONE is sent at the end of the timeline and HALF when the timeline reaches the given
            // percent.
            t.finishEvent = new FsmEvent("DONE");
            t.percentEvent = new FsmEvent("HALF");
            return t;
        }

        static PlayMakerFSM Npc(string name, out GameObject npc)
        {
            npc = new GameObject(name);
            var fsm = npc.AddComponent<PlayMakerFSM>();
            fsm.FsmName = "FSM";
            return fsm;
        }

        // An NPC whose counter phase "P" runs the states Wait (1 s) and Talk (1.4 s).
        static CounterObject CounterNpc(out PlayMakerFSM fsm, out NPCTalk talk, NPCTalk.TalkType type)
        {
            var npc = new GameObject("Npc");
            npc.AddComponent<Animator>();
            var counter = npc.AddComponent<CounterObject>();
            fsm = npc.GetComponent<PlayMakerFSM>();
            fsm.FsmName = "FSM";
            counter.fsmName = "FSM";
            talk = AddTalk(fsm.AddState("Talk").AddTransition("DONE", "Done"), "ab cd");
            talk.type = type;
            AddTalk(fsm.AddState("Wait"), "...");
            fsm.AddState("Done");
            counter.prestoreData = new[] { new CounterPhase { name = "P", stateNames = new[] { "Wait", "Talk" },
                reverseStateNames = new[] { "", "" }, statePeriods = new[] { 1f, 1.4f } } };
            counter.AddPhase("P");
            return counter;
        }

        static NPCTalkProxy Proxy(GameObject npc) { return npc.GetComponent<NPCTalkProxy>(); }

        static float Alpha(GameObject npc) { return Proxy(npc).talkBubble.text.GetComponent<CanvasRenderer>().GetAlpha(); }

        static string Text(GameObject npc) { return Proxy(npc).talkBubble.text.text; }

        static int StepUntilLeft(PlayMakerFSM fsm, string state)
        {
            int n = 0;
            // The 200-step cap ends the loop even if the talk never finishes; the count is
            // returned for range checks.
            while (fsm.ActiveStateName == state && n < 200) { Step(); n++; }
            return n;
        }

        [Fact]
        public void SeperatedTalkFadesInRevealsHoldsFadesOutThenFinishes()
        {
            var fsm = Npc("Npc", out GameObject npc);
            // Phase sync on a talker with no counter: a plain talk.
            AddTalk(fsm.AddState("Talk").AddTransition("DONE", "Done"), "ab cd").syncPhase = true;
            fsm.AddState("Done");
            // Five steps are half of the 0.2 s fade-in, so the alpha is 0.5 and every letter is
            // still hidden.
            Step(5);
            Assert.Equal("_Npc's TalkBubble", Proxy(npc).talkBubble.name);
            Assert.Equal(0.5f, Alpha(npc), 3);
            Assert.Equal(H + H + " " + H + H, Text(npc));
            // 36 steps in, the fade-in is over and "ab" and the space are shown, while "cd" is
            // still hidden.
            Step(31);
            Assert.Equal(1f, Alpha(npc));
            Assert.Equal("ab " + H + H, Text(npc));
            // 65 steps in, the whole line shows and the fade-out is half done.
            Step(29);
            Assert.Equal("ab cd", Text(npc));
            Assert.Equal(0.5f, Alpha(npc), 2);
            // Six more steps end the 1.4 s timeline; DONE moves the FSM on and the proxy stops
            // talking.
            Assert.Equal(6, StepUntilLeft(fsm, "Talk"));
            Assert.Equal("Done", fsm.ActiveStateName);
            Assert.Equal(0f, Alpha(npc));
            Assert.False(Proxy(npc).isTalking);
        }

        [Fact]
        public void PercentEventAtItsPointThenRewindResumesAndHidesAgain()
        {
            var fsm = Npc("Npc", out GameObject npc);
            AddTalk(fsm.AddState("Talk").AddTransition("HALF", "Back"), "ab cd", 1f, 0.5f);
            var back = AddTalk(fsm.AddState("Back").AddTransition("DONE", "Hidden"), "ab cd", -1f);
            fsm.AddState("Hidden");
            Step();
            // HALF comes at 0.7 s, half of the 1.4 s timeline and about 35 steps in; Back, at
            // speed -1 on the same text, resumes from there instead of starting at the end.
            Assert.InRange(StepUntilLeft(fsm, "Talk"), 34, 35);
            Assert.Equal("Back", fsm.ActiveStateName);
            Assert.InRange(back.curTime, 0.7f, 0.75f);
            Step(11);
            // Eleven backward steps bring the reveal down until only "a" shows, at full alpha.
            Assert.Equal("a" + H + " " + H + H, Text(npc));
            Assert.Equal(1f, Alpha(npc));
            // Running back through the fade-in to zero sends DONE, with the bubble faded out and
            // every letter hidden again.
            Assert.InRange(StepUntilLeft(fsm, "Back"), 24, 27);
            Assert.Equal("Hidden", fsm.ActiveStateName);
            Assert.Equal(0f, Alpha(npc));
            Assert.Equal(H + H + " " + H + H, Text(npc));
        }

        [Fact]
        public void StartTimeComesFromInitTimeElseFromTheEndWhenRewindingNewText()
        {
            var fsmA = Npc("A", out GameObject a);
            var ta = AddTalk(fsmA.AddState("Talk"), "<b>ab</b> cd");
            ta.initTime = 0.7f;
            ta.storeTime = new FsmFloat("t");
            var fsmB = Npc("B", out GameObject b);
            AddTalk(fsmB.AddState("Talk"), "ab cd", -1f);
            var fsmC = Npc("C", out GameObject c);
            var tc = AddTalk(fsmC.AddState("Talk").AddTransition("DONE", "Done"), "abcde");
            fsmC.FsmVariables.Add(new FsmString("line") { Value = "abcde" });
            tc.talkContent = new FsmString { UseVariable = true, Name = "line" };
            tc.letterPerSecond = 10f;
            fsmC.AddState("Done");
            var td = AddTalk(Npc("D", out GameObject d).AddState("Talk"), "");
            td.talkContent = new FsmString { UseVariable = true, Value = "abcde" };
            Step();
            // Starting at initTime 0.7, halfway through the reveal, "ab" shows with its bold tags
            // kept whole, and storeTime holds 0.72 after one step.
            Assert.Equal("<b>ab</b> " + H + H, Text(a));
            Assert.Equal(0.72f, ta.storeTime.Value, 3);
            // B rewinds new text, so it starts at the end: the whole line, at alpha 0.1 near the
            // end of the fade-out.
            Assert.Equal("ab cd", Text(b));
            Assert.Equal(0.1f, Alpha(b), 3);
            // At ten letters a second C's five letters take 0.5 s, so the whole talk of 0.2 + 0.5
            // + 0.2 s lasts about 45 steps.
            Assert.Equal(0.5f, tc.talkTime.Value);
            Assert.InRange(StepUntilLeft(fsmC, "Talk"), 43, 45);
            Assert.Equal(1f, td.talkTime.Value);   // no letter rate: the given talk time
        }

        [Fact]
        public void ContinueOnExitTalksOnAloneUntilItsEndAndHideTalkStopsItAtOnce()
        {
            var fsmA = Npc("A", out GameObject a);
            AddTalk(fsmA.AddState("Talk").AddTransition("HALF", "Idle"), "ab cd", 1f, 0.5f).continueOnExit = true;
            fsmA.AddState("Idle");
            var fsmB = Npc("B", out GameObject b);
            AddTalk(fsmB.AddState("Talk").AddTransition("HALF", "Hide"), "ab cd", 1f, 0.5f).continueOnExit = true;
            fsmB.AddState("Hide").AddAction<HideTalk>();
            b.AddComponent<CharacterRenderer>().partList = new CharacterPartRenderer[0];
            var talker = b.AddComponent<Talker>();
            Step();
            talker.Talk("hello there, my friend. How are you?");
            // A's talk runs on alone after HALF leaves its state, while B's Hide state runs
            // HideTalk, which ends its talk at once together with the line started through the
            // Talker.
            Step(36);
            Assert.Equal("Idle", fsmA.ActiveStateName);
            Assert.Equal("Hide", fsmB.ActiveStateName);
            Assert.False(talker.isTalking);
            Assert.Equal(0f, talker.talkBubble.alpha);
            // A still shows its whole line while B stays hidden; 15 more steps finish A's
            // timeline.
            Step(26);
            Assert.True(Proxy(a).isContinuelyTalking);
            Assert.Equal("ab cd", Text(a));
            Assert.Equal(0f, Alpha(b));
            Assert.False(Proxy(b).isContinuelyTalking);
            Step(15);
            Assert.False(Proxy(a).isContinuelyTalking);
            Assert.Equal(0f, Alpha(a));
        }

        [Fact]
        public void InPhaseAndInStateTakeTheirTimeFromTheCounterAndFinishAtTheEnd()
        {
            var phase = CounterNpc(out PlayMakerFSM fsmP, out NPCTalk inPhase, NPCTalk.TalkType.InPhase).topPhase;
            phase.percent = 0.55f;
            var state = CounterNpc(out PlayMakerFSM fsmS, out NPCTalk inState, NPCTalk.TalkType.InState).topPhase;
            state.percent = 0.55f;
            // The counter marks the second state of the phase as a talk state.
            Assert.Equal(CounterPhase.StateType.Talk, state.stateTypes[1]);
            Step(10);
            // Percent 0.55 of the 2.4 s phase is 1.32 s: InPhase uses that time as it is, 0.12 s
            // into the fade-out at alpha 0.4, and InState subtracts the 1 s Wait state, giving
            // 0.32 s, early in the reveal with no letter shown yet.
            Assert.Equal(1.32f, inPhase.curTime, 3);
            Assert.Equal("ab cd", Text(inPhase.Owner));
            Assert.Equal(0.4f, Alpha(inPhase.Owner), 3);
            Assert.Equal(0.32f, inState.curTime, 3);
            Assert.Equal(H + H + " " + H + H, Text(inState.Owner));
            // At percent 1 both times reach their ends, 2.4 and 1.4, and each talk sends DONE.
            phase.percent = state.percent = 1f;
            Step(5);
            Assert.Equal(2.4f, inPhase.curTime, 3);
            Assert.Equal(1.4f, inState.curTime, 3);
            Assert.Equal("Done", fsmP.ActiveStateName);
            Assert.Equal("Done", fsmS.ActiveStateName);
        }

        [Fact]
        public void SyncPhaseMovesTheCounterWithTheTalkBothWays()
        {
            var counter = CounterNpc(out PlayMakerFSM fsm, out NPCTalk talk, NPCTalk.TalkType.Seperated);
            talk.syncPhase = true;
            var back = AddTalk(fsm.AddState("TalkBack").AddTransition("DONE", "Done"), "ab cd", -1f);
            back.syncPhase = true;
            CounterPhase p = counter.topPhase;
            p.percent = 1.7f / 2.4f;
            // Phase time 1.7 s is 0.7 s into Talk; after ten steps the talk is near 0.9 s and the
            // phase follows it as (1 + time) / 2.4, with the last normalized time at time / 1.4.
            Step(10);
            Assert.InRange(talk.curTime, 0.89f, 0.93f);
            Assert.Equal((1f + talk.curTime) / 2.4f, p.percent, 4);
            Assert.Equal(Animator.StringToHash("talk"), p.lastStateNameHash);
            Assert.Equal(talk.curTime / 1.4f, p.lastNormalizedTime, 4);
            fsm.SetState("TalkBack");
            Step(10);
            // The backward talk lowers the percent through its own time instead of making the
            // phase count in reverse.
            Assert.False(p.isReverseCounting);
            Assert.InRange(back.curTime, 0.69f, 0.73f);
            Assert.Equal((1f + back.curTime) / 2.4f, p.percent, 4);
            StepUntilLeft(fsm, "TalkBack");
            Assert.Equal("Done", fsm.ActiveStateName);
            // The rewind ends at or just below 0, which leaves the phase near the start of Talk, 1
            // / 2.4.
            Assert.InRange(back.curTime, -0.05f, 0f);
            Assert.Equal((1f + back.curTime) / 2.4f, p.percent, 4);
        }

        [Fact]
        public void SpeakFaceAlternatesEveryBlinkPeriodWhileRevealing()
        {
            var fsm = Npc("Npc", out GameObject npc);
            var head = new GameObject("Head");
            head.transform.parent = npc.transform;
            head.AddComponent<SpriteRenderer>();
            var part = head.AddComponent<CharacterPartRenderer>();
            npc.AddComponent<CharacterRenderer>().headIndex = 0;
            Texture normal = new Texture2D(1, 1), speak = new Texture2D(1, 1);
            var t = AddTalk(fsm.AddState("Talk"), "ab cd");
            t.useSpeakFace = true;
            t.normalFace = normal;
            t.speakFace = speak;
            var seen = new Texture[5];
            // After 5, 13, 18, 23 and 65 steps in total, the face is normal during the fade-in,
            // alternates with the speak face while letters are revealed, and is normal again once
            // the reveal is over.
            int[] frames = { 5, 8, 5, 5, 42 };
            for (int i = 0; i < frames.Length; i++)
            {
                Step(frames[i]);
                seen[i] = part.sprite;
            }
            Assert.Equal(new[] { normal, speak, normal, speak, normal }, seen);
        }
    }
}

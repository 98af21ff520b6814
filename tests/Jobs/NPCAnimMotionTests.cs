/*
 * Tests the NPCAnimMotion action, which plays an Animator state on an NPC that carries a
 * CounterObject and moves the NPC along with it. Each test builds a walker with two counter phases
 * taken from the given state names and adds motion actions to FSM states through the Npc helper.
 * It then wires finish, reach or time events to transitions, steps the scene, and checks the
 * position, the animator state and the percent of the top counter phase. The modes covered are
 * motion taken from the clip played forward and backward, a given point, a given target, straight
 * and Bezier way points, and a countdown.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Clock.Actions;
using Xunit;

namespace Clock.Tests.Jobs
{
    public class NPCAnimMotionTests : SceneTest
    {
        static CounterObject Walker(out PlayMakerFSM fsm, params string[] states)
        {
            // The first phase is built from the first two names and the second from the last two,
            // so with two names both phases share them, and with four names the second phase holds
            // the Bezier states.
            var co = Npc.Make(Npc.Phase("P", new[] { states[0] }, new[] { 1f }, new[] { states[1] }),
                Npc.Phase("B", new[] { states[states.Length - 2] }, new[] { 1f }, new[] { states[states.Length - 1] }));
            fsm = co.GetComponent<PlayMakerFSM>();
            return co;
        }

        static void On(PlayMakerFSM fsm, string state, string evt, string to)
        {
            // Adds a transition on the named event from one state to another.
            fsm.Fsm.GetState(state).AddTransition(evt, to);
        }

        [Fact]
        public void WalkInPhaseMovesByTheClipBothWaysAndSyncsThePercent()
        {
            var co = Walker(out var fsm, "Walk", "Back");
            fsm.AddState("End");
            Npc.Motion(fsm, "Walk", "Walk").animationFinishEvent = new FsmEvent("DONE");
            var back = Npc.Motion(fsm, "Back", "Walk", -1);
            back.animationFinishEvent = new FsmEvent("DONE");
            On(fsm, "Walk", "DONE", "End");
            On(fsm, "Back", "DONE", "End");
            fsm.Fsm.StartState = "Walk";
            var anim = co.GetComponent<Animator>();
            co.effectPrefab = CounterDialTests.EffectPrefab();

            Step();
            co.CreateCounterEffect();
            Step(25);
            float x = co.transform.position.x;
            Assert.Equal(1f, x, 2);
            // Partway through Walk the NPC is 1 unit along and the percent is 0.5, so the clip
            // covers 2 units and the percent follows x / 2; the counter effect reports the same
            // percent.
            Assert.Equal(x / 2, co.topPhase.percent, 3);
            Assert.Equal(co.topPhase.percent, co.currentEffectGO.GetComponent<CounterEffect>().GetPercent(), 4);
            // The phase remembers the hash of the Animator state it last followed.
            Assert.Equal(Animator.StringToHash("Walk"), co.topPhase.lastStateNameHash);
            Npc.StepWhile(fsm, "Walk");
            Assert.Equal(2f, co.transform.position.x, 2);
            Assert.Equal(1f, co.topPhase.percent);

            // Played backward from the end of the same state the NPC walks back and the phase rewinds.
            fsm.SetState("Back");
            // With speed -1 the same clip runs from its end, so after about half of it the NPC is
            // back at x = 1 and both the percent and the last normalized time read 0.5.
            Step(26);
            x = co.transform.position.x;
            Assert.Equal(1f, x, 1);
            Assert.Equal(x / 2, co.topPhase.percent, 2);
            Assert.Equal(x / 2, co.topPhase.lastNormalizedTime, 2);
            // Reversed play is done through the Animator's Speed parameter, which reads -1 here.
            Assert.Equal(-1f, anim.GetFloat("Speed"));
            Npc.StepWhile(fsm, "Back");
            Assert.Equal("End", fsm.ActiveStateName);
            Assert.Equal(0f, co.transform.position.x, 2);
            Assert.Equal(0f, co.topPhase.percent, 2);
            // Entered again on its finished clip: the first update does not check for the end.
            fsm.SetState("Back");
            Step();
            Assert.Equal("Back", fsm.ActiveStateName);
            Step();
            Assert.Equal("End", fsm.ActiveStateName);
        }

        [Fact]
        public void CrossFadeSteersToTheGivenPointThenToTheTarget()
        {
            var co = Walker(out var fsm, "Go", "Chase");
            var go = Npc.Motion(fsm, "Go", "Run");
            go.playType = NPCAnimMotion.PlayType.CrossFade;
            go.transitionDuration = 0.1f;
            go.mode = NPCAnimMotion.MotionMode.GivenPoint;
            go.givenPoint = new Vector3(1, 1, 0);
            go.reachPointEvent = new FsmEvent("REACH");
            var chase = Npc.Motion(fsm, "Chase", "Run");
            chase.mode = NPCAnimMotion.MotionMode.GivenTarget;
            chase.givenTarget = new GameObject("Target");
            chase.reachPointEvent = go.reachPointEvent;
            On(fsm, "Go", "REACH", "Chase");
            On(fsm, "Chase", "REACH", "End");
            fsm.AddState("End");

            // After five steps the cross-fade to Run is still under way, and the NPC is moving on
            // the diagonal from the origin toward (1, 1), so x equals y.
            Step(5);
            Assert.True(co.GetComponent<Animator>().GetNextAnimatorStateInfo(0).IsName("Run"));
            var p = co.transform.position;
            Assert.Equal(p.x, p.y, 4);
            Npc.StepWhile(fsm, "Go");
            Assert.Equal("Chase", fsm.ActiveStateName);
            // Reaching the given point puts the NPC exactly on it and fires REACH, which moves the
            // FSM to Chase.
            Assert.Equal(new Vector3(1, 1, 0), co.transform.position);
            var target = chase.givenTarget.Value.transform;
            // The target is placed 1.99 units to the left; Chase follows it and ends exactly on
            // its position.
            target.position = co.transform.position + new Vector3(-1.99f, 0, 0);
            Npc.StepWhile(fsm, "Chase");
            Assert.Equal("End", fsm.ActiveStateName);
            Assert.Equal(target.position, co.transform.position);
        }

        [Fact]
        public void FixedDurationCrossFadeLastsThatManySeconds()
        {
            var co = Walker(out var fsm, "Fade", "Back");
            var fade = Npc.Motion(fsm, "Fade", "Run");
            fade.playType = NPCAnimMotion.PlayType.CrossFade;
            fade.fixedDuration = true;
            fade.transitionDuration = 0.25f;
            var anim = co.GetComponent<Animator>();
            anim.AddState("Long", new AnimationClip("long", 2));
            anim.Play("Long");
            // With a fixed duration the 0.25 s transition is counted in seconds, not as a fraction
            // of the 2-second Long clip being left: it is still running after 12 steps and is done
            // after 13.
            Step(12);
            Assert.True(anim.GetNextAnimatorStateInfo(0).IsName("Run"));
            Step();
            Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("Run"));
        }

        [Fact]
        public void WayPointsStraightAndBezierBothWaysKeepProgressInTheCounter()
        {
            var co = Walker(out var fsm, "Path", "PathBack", "Curve", "CurveBack");
            var pts = new FsmGameObject[3];
            for (int i = 0; i < 3; i++)
                pts[i] = new GameObject("W" + i);
            // W0 (0,0), W1 (1,0) and W2 (1,1) make a right angle with two unit legs, 2 units in
            // all.
            pts[1].Value.transform.position = new Vector3(1, 0, 0);
            pts[2].Value.transform.position = new Vector3(1, 1, 0);
            var reach = new FsmEvent("REACH");
            string[] names = { "Path", "PathBack", "Curve", "CurveBack", "End" };
            for (int i = 0; i < 4; i++)
            {
                // States with an even index play forward and those with an odd index play
                // backward, the last two use the Bezier curve, and each state hands on to the next
                // name on REACH.
                var m = Npc.Motion(fsm, names[i], "Run", i % 2 == 0 ? 1 : -1);
                m.mode = NPCAnimMotion.MotionMode.GivenWayPoints;
                m.wayPoints = pts;
                m.isBezierWayPoints = i > 1;
                m.reachPointEvent = reach;
                On(fsm, names[i], "REACH", names[i + 1]);
            }
            fsm.AddState("End");
            // Way-point progress is looked up in the counter under the played state's name joined
            // with the way-point names.
            string key = "Run|W0|W1|W2";

            // After 36 steps the NPC has turned the corner at W1: it is on segment index 1 at x =
            // 1, and the percent is the distance walked over the 2-unit path, (1 + y) / 2.
            Step(36);
            Assert.Equal(CounterPhase.StateType.Distance, co.topPhase.stateTypes[0]);
            Assert.Equal(1, co.FindWayPointIndex(key));
            Assert.Equal(1f, co.transform.position.x, 4);
            Assert.Equal((1 + co.transform.position.y) / 2, co.topPhase.percent, 3);
            Npc.StepWhile(fsm, "Path");
            Assert.Equal(new Vector3(1, 1, 0), co.transform.position);
            Assert.Equal(1f, co.topPhase.percent, 4);
            Npc.StepWhile(fsm, "PathBack");
            Assert.Equal("Curve", fsm.ActiveStateName);
            Assert.Equal(Vector3.zero, co.transform.position);
            // Walking back rewinds the segment index and the percent to 0.
            Assert.Equal(0, co.FindWayPointIndex(key));
            Assert.Equal(0f, co.topPhase.percent, 4);

            // Phase B holds Curve and CurveBack, and there the percent follows the curve parameter
            // t instead of the distance.
            co.AddPhase("B");
            Step(30);
            float t = co.FindBezierPercent(key);
            Assert.InRange(t, 0.2f, 0.9f);
            Assert.Equal(t, co.topPhase.percent, 4);
            // The position is the Bezier point at t, with the three way points as control points.
            Assert.True((Helper.GetBezierPoint(new[] { Vector3.zero, Vector3.right, new Vector3(1, 1, 0) }, t) - co.transform.position).magnitude < 1e-4f);
            Npc.StepWhile(fsm, "Curve");
            Assert.Equal(1f, co.FindBezierPercent(key));
            Assert.True((co.transform.position - new Vector3(1, 1, 0)).magnitude < 1e-4f);
            Npc.StepWhile(fsm, "CurveBack");
            Assert.Equal("End", fsm.ActiveStateName);
            Assert.Equal(0f, co.FindBezierPercent(key));
            Assert.True(co.transform.position.magnitude < 1e-4f);
        }

        [Fact]
        public void CountdownSendsTheTimeEventAndZeroSendsItAtOnce()
        {
            var co = Walker(out var fsm, "Wait", "Now");
            foreach (string s in new[] { "Wait", "Now" })
            {
                var m = Npc.Motion(fsm, s, s == "Wait" ? "Run" : "Walk");
                m.useCountdown = true;
                m.countDownTime = s == "Wait" ? 0.09f : 0f;
                m.reachTimeEvent = new FsmEvent("TIME");
                On(fsm, s, "TIME", "End");
            }
            fsm.AddState("End");
            // Wait counts down 0.09 s: four steps leave it still counting and the fifth sends
            // TIME.
            Step(4);
            Assert.Equal("Wait", fsm.ActiveStateName);
            Step();
            Assert.Equal("End", fsm.ActiveStateName);
            // Leaving at once on entry still plays the state.
            fsm.SetState("Now");
            Assert.Equal("End", fsm.ActiveStateName);
            Assert.True(co.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Walk"));
        }

        [Fact]
        public void CoincidentBezierWayPointsSkipTheFrame()
        {
            var co = Walker(out var fsm, "Path", "Back");
            var m = Npc.Motion(fsm, "Path", "Run");
            m.mode = NPCAnimMotion.MotionMode.GivenWayPoints;
            m.isBezierWayPoints = true;
            // Both way points sit at the origin, so the curve has no length; the frame is skipped,
            // the NPC stays where it is and no REACH leaves Path.
            m.wayPoints = new FsmGameObject[] { new GameObject("A"), new GameObject("B") };
            Step(5);
            Assert.Equal("Path", fsm.ActiveStateName);
            Assert.Equal(Vector3.zero, co.transform.position);
        }
    }
}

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
            var co = Npc.Make(Npc.Phase("P", new[] { states[0] }, new[] { 1f }, new[] { states[1] }));
            fsm = co.GetComponent<PlayMakerFSM>();
            return co;
        }

        static void On(PlayMakerFSM fsm, string state, string evt, string to)
        {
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

            Step(26);
            float x = co.transform.position.x;
            Assert.Equal(1f, x, 2);
            Assert.Equal(x / 2, co.topPhase.percent, 3);
            Assert.Equal(Animator.StringToHash("Walk"), co.topPhase.lastStateNameHash);
            Npc.StepWhile(fsm, "Walk");
            Assert.Equal(2f, co.transform.position.x, 2);
            Assert.Equal(1f, co.topPhase.percent);

            // Played backward from the end of the same state the NPC walks back and the phase rewinds.
            fsm.SetState("Back");
            Step(26);
            x = co.transform.position.x;
            Assert.Equal(1f, x, 1);
            Assert.Equal(x / 2, co.topPhase.percent, 2);
            Assert.Equal(x / 2, co.topPhase.lastNormalizedTime, 2);
            Assert.Equal(-1f, anim.GetFloat("Speed"));
            Npc.StepWhile(fsm, "Back");
            Assert.Equal("End", fsm.ActiveStateName);
            Assert.Equal(0f, co.transform.position.x, 2);
            Assert.Equal(0f, co.topPhase.percent, 2);
        }
    }
}

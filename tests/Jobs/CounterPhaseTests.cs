/*
 * Provides an Npc builder and tests for phase data, the phase stack and the FSM actions that read
 * it. Npc.Make gives an NPC an Animator, a CharacterAnimation whose private clip and curve arrays
 * are filled by reflection, and a CounterObject holding the given phases. The first Step pushes
 * phase 0 and reads each phase state's FSM actions into state types, talk content and animator
 * state hashes. The tests then change the top phase's percent or the FSM's state directly and
 * check flags, stored variables and transitions.
 */
using System.Reflection;
using UnityEngine;
using HutongGames.PlayMaker;
using Clock.Actions;
using Xunit;

namespace Clock.Tests.Jobs
{
    // An NPC as a scene holds it: Animator states Idle, Walk (1 s, once) and Run (1 s, loop), both
    // moving 2 units/s in x by CharacterAnimation curves, and a CounterObject (with its FSM).
    internal static class Npc
    {
        /// <summary>
        /// Walk plays once and Run loops, both driven by "Speed". The x curve goes from 0 to 2 over
        /// 1 s with slope 2, and y stays flat. defaultPhaseIndex 0 makes the first phase the one
        /// pushed at start.
        /// </summary>
        public static CounterObject Make(params CounterPhase[] phases)
        {
            var go = new GameObject("NPC");
            var anim = go.AddComponent<Animator>();
            anim.AddState("Idle", new AnimationClip("idle", 1));
            var walk = new AnimationClip("walk", 1);
            var run = new AnimationClip("run", 1);
            anim.AddState("Walk", walk, 0, false, "Speed");
            anim.AddState("Run", run, 0, true, "Speed");
            var ca = go.AddComponent<CharacterAnimation>();
            var x = new AnimationCurve(new Keyframe(0, 0, 2, 2), new Keyframe(1, 2, 2, 2));
            var y = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0));
            Set(ca, "animClipPair", new[] { walk, run });
            Set(ca, "animXCurves", new[] { x, x });
            Set(ca, "animYCurves", new[] { y, y });
            var co = go.AddComponent<CounterObject>();
            co.prestoreData = phases;
            co.defaultPhaseIndex = 0;
            return co;
        }

        static void Set(object o, string field, object v)
        {
            // GetField returns null for a misspelt name, so SetValue then throws a
            // NullReferenceException.
            o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, v);
        }

        public static CounterPhase Phase(string name, string[] states, float[] periods, string[] reverse = null)
        {
            // Without reverse names, each state gets a null reverse name in an array of the same
            // length.
            return new CounterPhase { name = name, stateNames = states, statePeriods = periods, reverseStateNames = reverse ?? new string[states.Length] };
        }

        public static NPCAnimMotion Motion(PlayMakerFSM fsm, string state, string animState, float speed = 1)
        {
            var a = fsm.AddState(state).AddAction<NPCAnimMotion>();
            a.stateName = animState;
            a.speed = speed;
            return a;
        }

        public static void StepWhile(PlayMakerFSM fsm, string state, int max = 200)
        {
            // Steps 0.02 s at a time for at most max steps, stopping as soon as the FSM leaves the
            // given state.
            for (int i = 0; i < max && fsm.ActiveStateName == state; i++)
                EngineLoop.Step(0.02f);
        }
    }

    public class CounterPhaseTests : SceneTest
    {
        static CounterObject TalkingWalker(out PlayMakerFSM fsm)
        {
            // Phase R's state "Gone" has no FSM state of its own. Its recover state "Walking"
            // supplies the motion, so R's animator state becomes Walk.
            var co = Npc.Make(Npc.Phase("P", new[] { "Walking", "Talking" }, new[] { 1f, 3f }),
                Npc.Phase("Q", new[] { "Talking" }, new[] { 1f }),
                new CounterPhase { name = "R", stateNames = new[] { "Gone" }, recoverStateNames = new[] { "Walking" }, statePeriods = new[] { 1f }, reverseStateNames = new string[1] });
            fsm = co.GetComponent<PlayMakerFSM>();
            fsm.AddState("Idle");
            Npc.Motion(fsm, "Walking", "Walk");
            // NPCTalk marks "Talking" as a Talk state with content "hi". Its talk state name
            // "talk" becomes the phase's last state hash.
            var talk = fsm.AddState("Talking").AddAction<NPCTalk>();
            talk.talkContent = "hi";
            talk.talkStateName = "talk";
            return co;
        }

        [Fact]
        public void GiveAndAbsorbReachAValidTargetAfterTwoFixedSteps()
        {
            var co = TalkingWalker(out _);
            var player = new GameObject("Player");
            var pf = player.AddComponent<PlayMakerFSM>();
            var give = new FsmFloat("give");
            var absorb = new FsmFloat("absorb");
            var areaVar = new FsmGameObject("area");
            var deVar = new FsmGameObject("deactivate");
            pf.FsmVariables.Add(give);
            pf.FsmVariables.Add(absorb);
            pf.FsmVariables.Add(areaVar);
            pf.FsmVariables.Add(deVar);
            var check = pf.AddState("Check");
            var a = check.AddAction<IsTargetValid>();
            a.giveAxis = new FsmFloat { UseVariable = true, Name = "give" };
            a.absorbAxis = new FsmFloat { UseVariable = true, Name = "absorb" };
            a.activateAreaGO = new FsmGameObject { UseVariable = true, Name = "area" };
            a.deactivateAreaGO = new FsmGameObject { UseVariable = true, Name = "deactivate" };
            a.giveEvent = new FsmEvent("GIVE");
            a.absorbEvent = new FsmEvent("ABSORB");
            check.AddTransition("GIVE", "Give").AddTransition("ABSORB", "Absorb");
            pf.AddState("Give");
            pf.AddState("Absorb");
            var area = new GameObject("Area").AddComponent<ActivateArea>();
            area.target = co.gameObject;
            areaVar.Value = area.gameObject;
            give.Value = 1;

            // The first Step builds phase P, typing Walking as Origin and Talking as Talk, while
            // the check is still pending. The second Step sends GIVE.
            Step();
            Assert.Single(co.phases);
            Assert.Equal("P", co.topPhase.name);
            Assert.Equal(new[] { CounterPhase.StateType.Origin, CounterPhase.StateType.Talk }, co.topPhase.stateTypes);
            Assert.Equal(Animator.StringToHash("Walk"), co.topPhase.lastStateNameHash);
            Assert.Equal("Check", pf.ActiveStateName);
            Step();
            Assert.Equal("Give", pf.ActiveStateName);

            // At percent 0 there is nothing to absorb; at 0.5 there is.
            pf.SetState("Check");
            give.Value = 0;
            absorb.Value = 1;
            // At percent 0 absorbing is refused, yet storeTarget still holds the NPC that the area
            // points at.
            Step(3);
            Assert.Equal("Check", pf.ActiveStateName);
            Assert.Same(co.gameObject, a.storeTarget.Value);
            co.topPhase.percent = 0.5f;
            Step();
            Assert.Equal("Absorb", pf.ActiveStateName);

            // A deactivate area on the same target hides it.
            var de = new GameObject("Deactivate").AddComponent<DeactivateArea>();
            de.target = co.gameObject;
            deVar.Value = de.gameObject;
            pf.SetState("Check");
            // A deactivate area aimed at the same target wins: the FSM stays in Check and
            // storeTarget is cleared.
            Step(3);
            Assert.Equal("Check", pf.ActiveStateName);
            Assert.Null(a.storeTarget.Value);

            // Losing the area clears the target only on the second check.
            deVar.Value = null;
            absorb.Value = 0;
            Step();
            Assert.Same(co.gameObject, a.storeTarget.Value);
            areaVar.Value = null;
            // With the area gone, the first check keeps the old target and the next one clears it.
            Step();
            Assert.Same(co.gameObject, a.storeTarget.Value);
            Step();
            Assert.Null(a.storeTarget.Value);
        }

        [Fact]
        public void PercentMapsToStateIndexAndStatePercentBothWays()
        {
            // The periods 1 and 3 total 4. Percent 0.5 is time 2, which falls in B (time 1 to 4),
            // so statePercent is (2 - 1) / 3.
            var p = Npc.Phase("P", new[] { "A", "B" }, new[] { 1f, 3f }, new[] { "rA", "rB" });
            p.percent = 0.5f;
            Assert.Equal("B", p.stateName);
            Assert.Equal(1f / 3f, p.statePercent, 4);
            Assert.Equal(3f, p.statePeriod);
            // Percent 0.25 is time 1, the A/B border. Counting forward it belongs to B at 0.
            // Counting in reverse it belongs to A at 1.
            p.percent = 0.25f;
            Assert.Equal("B", p.stateName);
            Assert.Equal(0f, p.statePercent, 4);
            p.isReverseCounting = true;
            Assert.Equal("A", p.stateName);
            Assert.Equal(1f, p.statePercent, 4);
            p.percent = 0f;
            Assert.Equal("A", p.stateName);
            p.isReverseCounting = false;
            p.percent = 1f;
            Assert.Equal("B", p.stateName);
            // The lookups take the reverse names: rB gives B's period 3, rA gives A's share 1/4.
            // An unknown name gives 0 and HasState false.
            Assert.Equal(3f, p.GetStatePeriodByFSMStateName("rB"));
            Assert.Equal(0.25f, p.GetStatePeriodPercentByFSMStateName("rA"));
            Assert.Equal(0f, p.GetStatePeriodByFSMStateName("C"));
            Assert.True(p.HasState("rB"));
            Assert.False(p.HasState("C"));
        }

        [Fact]
        public void PlayAndRewindFollowPercentLocksAndDirtyMarks()
        {
            var co = TalkingWalker(out var fsm);
            var lockPlay = fsm.AddState("Lock").AddAction<LockPhase>();
            lockPlay.lockPlay = true;
            fsm.AddState("Unlock").AddAction<LockPhase>();
            fsm.AddState("DirtyPlay").AddAction<MarkPhaseDirty>();
            fsm.AddState("DirtyRewind").AddAction<MarkPhaseDirty>().type = MarkPhaseDirty.DirtyType.Rewind;
            // Before the first Step there is no phase, so neither flag is set.
            Assert.False(co.canPlay || co.canRewind);

            Step();
            // At percent 0, play is allowed and rewind is not.
            Assert.True(co.canPlay);
            Assert.False(co.canRewind);
            co.topPhase.percent = 0.5f;
            // LockPhase with lockPlay blocks play even mid-phase, while rewind stays open at 0.5.
            fsm.SetState("Lock");
            Assert.False(co.canPlay);
            Assert.True(co.canRewind);
            // MarkPhaseDirty re-opens play despite the lock.
            fsm.SetState("DirtyPlay");
            Assert.True(co.canPlay);
            // A sync that finds no phase state still clears the marks.
            co.SyncPhase(fsm.Fsm.ActiveState.Actions[0]);
            Assert.False(co.canPlay);
            fsm.SetState("Unlock");
            Assert.True(co.canPlay);
            // Percent 1 ends play and percent 0 ends rewind, unless a dirty mark re-opens it.
            co.topPhase.percent = 1f;
            Assert.False(co.canPlay);
            co.topPhase.percent = 0f;
            Assert.False(co.canRewind);
            fsm.SetState("DirtyRewind");
            Assert.True(co.canRewind);
        }

        [Fact]
        public void AddRemoveAndClearKeepTheStack()
        {
            var co = TalkingWalker(out _);
            Step();
            co.AddPhase("Q");
            // Pushing Q again while Q is on top changes nothing, and an unknown name is ignored
            // too. The count stays 2 and lastNormalizedTime keeps 0.5.
            co.AddPhase("Q");
            co.topPhase.lastNormalizedTime = 0.5f;
            co.AddPhase("Unknown");
            Assert.Equal(2, co.phases.Count);
            Assert.Equal(0.5f, co.topPhase.lastNormalizedTime);
            Assert.Equal("Q", co.topPhase.name);
            Assert.Equal(CounterPhase.StateType.Talk, co.topPhase.stateTypes[0]);
            Assert.Equal("hi", co.topPhase.talkContent[0]);
            Assert.Equal(Animator.StringToHash("talk"), co.topPhase.lastStateNameHash);
            Assert.True(co.IsPhaseInStack("P"));
            // A state without a motion falls back to its recover state's.
            co.AddPhase("R");
            Assert.Equal("Walk", co.topPhase.animatorStateNames[0]);
            // Three pops on P, Q, R leave P: the bottom phase stays on the stack.
            co.RemovePhase();
            co.RemovePhase();
            co.RemovePhase();
            Assert.Single(co.phases);
            Assert.Equal("P", co.topPhase.name);
            // After ClearPhase the stack is empty. An unknown name still pushes nothing, so rewind
            // stays off.
            co.ClearPhase();
            co.AddPhase("Unknown");
            Assert.Null(co.topPhase);
            Assert.False(co.canRewind);
        }

        [Fact]
        public void PhaseQueryActionsReportTheTopPhase()
        {
            var co = TalkingWalker(out var fsm);
            var ask = fsm.AddState("Ask");
            // IsPhaseInStack sends IN and stores true when the name is on the stack. For Q it
            // stays in Ask and stores false.
            var inStack = ask.AddAction<IsPhaseInStack>();
            inStack.phaseName = "P";
            inStack.sendEvent = new FsmEvent("IN");
            ask.AddTransition("IN", "Yes");
            fsm.AddState("Yes");
            var info = fsm.AddState("Info").AddAction<GetTopPhaseInfo>();
            var sw = fsm.AddState("Switch");
            // LastStateSwitch compares the last animator state with each name in order. Walk
            // matches the second name and sends WALKED, storing the last normalized time.
            var last = sw.AddAction<LastStateSwitch>();
            last.compareTo = new FsmString[] { "Run", "Walk" };
            last.sendEvent = new[] { new FsmEvent("RAN"), new FsmEvent("WALKED") };
            sw.AddTransition("RAN", "Yes").AddTransition("WALKED", "Walked");
            fsm.AddState("Walked");
            Step();
            co.topPhase.percent = 0.4f;
            co.topPhase.lastNormalizedTime = 0.7f;

            fsm.SetState("Ask");
            Assert.Equal("Yes", fsm.ActiveStateName);
            Assert.True(inStack.storeResult.Value);
            inStack.phaseName.Value = "Q";
            fsm.SetState("Ask");
            Assert.Equal("Ask", fsm.ActiveStateName);
            Assert.False(inStack.storeResult.Value);

            fsm.SetState("Info");
            Assert.Equal("P", info.storePhaseName.Value);
            Assert.Equal(0.4f, info.storePercent.Value);
            Assert.Equal(Animator.StringToHash("Walk"), info.storeLastStateNameHash.Value);
            Assert.Equal(0.7f, info.storeLastNormalizedTime.Value);

            fsm.SetState("Switch");
            Assert.Equal("Walked", fsm.ActiveStateName);
            Assert.Equal(0.7f, last.storeNormalizedTime.Value);
        }

        [Fact]
        public void EnergyStateReadsTheAreaTargetsFlags()
        {
            var box = new GameObject("Box");
            var bf = box.AddComponent<PlayMakerFSM>();
            // The box's FSM holds CanPlay true and CanRewind false. The TimeObject flags and the
            // action's stored values both follow these.
            bf.FsmVariables.Add(new FsmBool("CanPlay") { Value = true });
            bf.FsmVariables.Add(new FsmBool("CanRewind"));
            var time = box.AddComponent<TimeObject>();
            var area = new GameObject("Area").AddComponent<ActivateArea>();
            area.target = box;
            var a = AddActionFsm<GetTargetEnergyState>(new GameObject("Player"), out _);
            a.activateAreaTarget = area.gameObject;
            a.isEveryFrame = true;
            Step();
            Assert.Same(box, a.storeTarget.Value);
            Assert.True(a.storeCanPlay.Value && time.canPlay);
            Assert.False(a.storeCanRewind.Value || time.canRewind);
            // Once the area has no target, the stored target and flags are cleared on the next
            // update.
            area.target = null;
            Step();
            Assert.Null(a.storeTarget.Value);
            Assert.False(a.storeCanPlay.Value);
        }
    }
}

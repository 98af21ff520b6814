/*
 * Tests for the animator helper actions and state behaviours. They cover waiting on a state's
 * normalized time, mapping the current state name to an int, and accumulating play percent. They
 * also cover forwarding state enter, update and exit to delegates, and latching named animation
 * events. Wait places the action under test so that a finished wait shows up as the FSM's active
 * state changing to Done. Check and the table test run one-frame checks from a chosen start time.
 */
using System.Collections.Generic;
using UnityEngine;
using HutongGames.PlayMaker;
using Clock.Actions;
using Xunit;
using Kind = Clock.Actions.WaitAnimatorState.CheckType;

namespace Clock.Tests.Jobs
{
    public class AnimatorHelperTests : SceneTest
    {
        // Idle loops over 1 s, Attack plays once over 1 s.
        static Animator Actor()
        {
            var animator = new GameObject("Actor").AddComponent<Animator>();
            animator.AddState("Idle", new AnimationClip("Idle", 1));
            animator.AddState("Attack", new AnimationClip("Attack", 1), 0, false);
            return animator;
        }

        // State "Wait" with the action; its event END leads to "Done".
        static T Wait<T>(Animator animator, out PlayMakerFSM fsm) where T : FsmStateAction, new()
        {
            var action = AddActionFsm<T>(animator.gameObject, out fsm, "Wait");
            fsm.Fsm.GetState("Wait").AddTransition("END", "Done");
            fsm.AddState("Done");
            return action;
        }

        [Fact]
        public void WaitAnimatorStateSendsItsEventWhenTheTimeMeetsTheCheck()
        {
            var wait = Wait<WaitAnimatorState>(Actor(), out PlayMakerFSM fsm);
            wait.stateName = "Idle";
            wait.percentCheckType = Kind.GreaterThan;
            wait.floatValue = 0.5f;
            wait.isIncludingEqual = false;
            wait.sendEvent = new FsmEvent("END");
            // Three 0.25 s frames are not enough and a fourth is. This is consistent with each
            // check seeing the time before that frame's advance: 0, 0.25 and 0.5 fail the strict
            // greater-than, and 0.75 passes.
            Step(3, 0.25f);
            Assert.Equal("Wait", fsm.ActiveStateName);
            Step(1, 0.25f);
            Assert.Equal("Done", fsm.ActiveStateName);
        }

        /// <summary>
        /// Starts Idle at the given time, runs one frame with a single check and returns the stored
        /// result. The table below bears out that range checks use the float1/float2 pair and
        /// one-sided checks use floatValue.
        /// </summary>
        static bool Check(Kind type, bool equal, float time, string state = "Idle")
        {
            var animator = Actor();
            animator.Play("Idle", 0, time);
            var wait = AddActionFsm<WaitAnimatorState>(animator.gameObject, out PlayMakerFSM fsm);
            wait.stateName = state;
            wait.percentCheckType = type;
            wait.isIncludingEqual = equal;
            wait.isEveryFrame = false;
            wait.float1Value = 0.8f;   // bounds in either order
            wait.float2Value = 0.2f;
            wait.floatValue = 0.5f;
            Step();
            return wait.storeResult.Value;
        }

        [Fact]
        public void WaitAnimatorStateChecksWithAndWithoutEquality()
        {
            // Each row is (check, include equal, time, expected). At a bound, the inclusive form
            // passes and the exclusive form fails for all four kinds. Away from the bounds, 0.9 is
            // rejected by Between [0.2, 0.8] and LesserThan 0.5, and accepted by OutOf and
            // GreaterThan.
            foreach (var (kind, equal, time, pass) in new[] {
                (Kind.Between, true, 0.2f, true), (Kind.Between, false, 0.2f, false), (Kind.Between, true, 0.9f, false),
                (Kind.OutOf, true, 0.2f, true), (Kind.OutOf, false, 0.2f, false), (Kind.OutOf, true, 0.9f, true),
                (Kind.GreaterThan, true, 0.5f, true), (Kind.GreaterThan, false, 0.5f, false), (Kind.GreaterThan, true, 0.9f, true),
                (Kind.LesserThan, true, 0.5f, true), (Kind.LesserThan, false, 0.5f, false), (Kind.LesserThan, true, 0.9f, false) })
                Assert.True(pass == Check(kind, equal, time), kind + " " + equal + " " + time);
            Assert.False(Check(Kind.OutOf, true, 0.9f, "Attack"));   // another state never passes
        }

        [Fact]
        public void WaitCurrentAnimatorStateFinishEndsOnNameOrPercent()
        {
            var animator = Actor();
            var byName = Wait<WaitCurrentAnimatorStateFinish>(animator, out PlayMakerFSM fsm);
            byName.stateName = "Attack";
            byName.finishedEvent = new FsmEvent("END");
            // Idle is playing, so the name check cannot pass yet.
            Step(2, 0.25f);
            Assert.Equal("Wait", fsm.ActiveStateName);
            animator.Play("Attack");
            // With the name check alone, the wait ends on the first frame Attack is current,
            // without waiting for the state to finish.
            Step(1, 0.25f);
            Assert.Equal("Done", fsm.ActiveStateName);

            // Two more FSMs on the same object: one checks only the percent, the other both the
            // name and the percent.
            var byPercent = Wait<WaitCurrentAnimatorStateFinish>(animator, out PlayMakerFSM fsm2);
            byPercent.checkName = false;
            byPercent.checkPercent = true;
            byPercent.finishedEvent = new FsmEvent("END");
            var both = Wait<WaitCurrentAnimatorStateFinish>(animator, out PlayMakerFSM fsm3);
            both.stateName = "Attack";
            both.checkPercent = true;   // the named state must reach the percent too
            both.finishedEvent = new FsmEvent("END");
            animator.Play("Attack", 0, 0);
            // Attack starts at 0, and four 0.25 s frames do not yet satisfy the percent check for
            // either FSM.
            Step(4, 0.25f);
            Assert.Equal("Wait", fsm2.ActiveStateName);
            Assert.Equal("Wait", fsm3.ActiveStateName);
            Step(1, 0.25f);   // normalized time 1 reached
            Assert.Equal("Done", fsm2.ActiveStateName);
            Assert.Equal("Done", fsm3.ActiveStateName);
        }

        [Fact]
        public void CurrentStateMapsToAnIntAndPlayPercentIsRecorded()
        {
            var animator = Actor();
            animator.AddState("Run", new AnimationClip("Run", 1));
            var check = AddActionFsm<CheckAnimatorCurrentStateName>(animator.gameObject, out PlayMakerFSM fsm);
            // The strings and ints convert implicitly to FsmString and FsmInt. The arrays pair up
            // by index, mapping Idle to 1 and Attack to 2.
            check.compareTo = new FsmString[] { "Idle", "Attack" };
            check.intResult = new FsmInt[] { 1, 2 };
            check.isEveryFrame = true;
            Step();
            Assert.Equal(1, check.intVariable.Value);
            animator.Play("Attack");
            Step();
            Assert.Equal(2, check.intVariable.Value);
            // Run is not in compareTo, so nothing is written.
            animator.Play("Run");
            Step();
            Assert.Equal(2, check.intVariable.Value);   // no match keeps the last value

            // AnimPlayInfo is attached to the Spin state, and its value is read back per
            // GameObject through the static GetPlayPercent.
            animator.AddState("Spin", new AnimationClip("Spin", 1)).AddStateMachineBehaviour<AnimPlayInfo>();
            animator.Play("Spin");
            // Five 0.25 s frames of the 1 s looping clip give 1.25, so the percent is not wrapped
            // at the loop.
            Step(5, 0.25f);
            Assert.Equal(1.25f, AnimPlayInfo.GetPlayPercent(animator.gameObject));   // keeps growing past 1
            // An object that never played such a state gives 0 rather than throwing.
            Assert.Equal(0f, AnimPlayInfo.GetPlayPercent(new GameObject("Other")));
        }

        [Fact]
        public void StateMachineEventListenerCallsItsDelegates()
        {
            var animator = new GameObject("Actor").AddComponent<Animator>();
            animator.AddState("Idle", new AnimationClip("Idle", 1));
            // The listener is attached only to Attack, so frames spent in Idle produce no calls.
            var listener = animator.AddState("Attack", new AnimationClip("Attack", 1)).AddStateMachineBehaviour<StateMachineEventListener>();
            var calls = new List<string>();
            listener.AddOnStateEnterDelegate((info, layer) => calls.Add("enter " + info.IsName("Attack")));
            listener.AddOnStateUpdateDelegate((info, layer) => calls.Add("update"));
            listener.AddOnStateExitDelegate((info, layer) => calls.Add("exit " + layer));
            Step();
            Assert.Empty(calls);
            animator.Play("Attack");
            // Two frames in Attack give one enter and one update, so the frame that enters the
            // state does not also call update.
            Step(2);
            animator.Play("Idle");
            // Leaving Attack calls exit once, passing layer 0.
            Step();
            Assert.Equal(new[] { "enter True", "update", "exit 0" }, calls);
        }

        [Fact]
        public void AnimatorEventProxyLatchesTriggersFromAnimationEvents()
        {
            var go = new GameObject("Actor");
            var proxy = go.AddComponent<PlayMakerAnimatorEventProxy>();
            // Only names registered here are tracked, and each starts untriggered.
            proxy.AddCheckEvent("Hit");
            proxy.AddCheckEvent("Step");
            Assert.False(proxy.IsTriggered("Hit"));
            // AnimEventFunc receives the event's string and marks only that name as triggered.
            go.SendMessage("AnimEventFunc", "Hit");
            Assert.True(proxy.IsTriggered("Hit"));
            Assert.False(proxy.IsTriggered("Step"));
            // Registering a name that is already triggered resets it to false.
            proxy.AddCheckEvent("Hit");
            Assert.False(proxy.IsTriggered("Hit"));
            // A name that was never registered throws KeyNotFoundException rather than returning
            // false.
            Assert.Throws<KeyNotFoundException>(() => proxy.IsTriggered("Jump"));
        }
    }
}

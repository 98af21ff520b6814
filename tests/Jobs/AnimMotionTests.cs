/*
 * Tests for the animation-driven controller actions. Each test builds a scene in code, adds one
 * action to a PlayMaker FSM and advances frames with Step. It then checks the stored per-frame
 * motion, the moved control node, the facing scale, the player's input variables or an IK joint
 * position. Player sets up a shared character by writing per-clip curves, node names and offsets
 * into CharacterAnimation's private fields, so every expected value can be traced by hand from
 * those numbers.
 */
using System.Reflection;
using UnityEngine;
using HutongGames.PlayMaker;
using Clock.Actions;
using Xunit;

namespace Clock.Tests.Jobs
{
    public class AnimMotionTests : SceneTest
    {
        static AnimationCurve Line(float slope)
        {
            // Two keys with tangents equal to the slope give a straight line through (0, 0) and
            // (1, slope), so the value at normalized time t is slope * t; over a 0.1 s frame of a
            // 1 s clip, Line(2) changes by 0.2.
            return new AnimationCurve(new Keyframe(0, 0, slope, slope), new Keyframe(1, slope, slope, slope));
        }

        static void Near(Vector3 expected, Vector3 actual)
        {
            // Vector2 arguments convert implicitly to Vector3 with z 0, so one tolerance check
            // serves both, and a failure message shows both values.
            Assert.True((expected - actual).magnitude < 1e-4f, expected + " != " + actual);
        }

        static void Set(object o, string field, object value)
        {
            // An unknown field name makes GetField return null, so SetValue then throws a
            // NullReferenceException rather than silently doing nothing.
            typeof(CharacterAnimation).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);
        }

        // Looping "Walk" moves (2, 1) per second, one-shot "Jump" (1, -3); both offset the "Hand" node.
        static Animator Player()
        {
            var go = new GameObject("Player");
            var anim = go.AddComponent<CharacterAnimation>();
            // The Animator is fetched rather than added, so the setup depends on adding
            // CharacterAnimation also giving the object an Animator.
            var animator = go.GetComponent<Animator>();
            var walk = new AnimationClip("Walk", 1);
            var jump = new AnimationClip("Jump", 1);
            animator.AddState("Walk", walk);
            animator.AddState("Jump", jump, 0, false);
            // The arrays are parallel and indexed like animClipPair. Index 0 is Walk, with curves
            // x = 2t, y = t and offset (0.5, 0). Index 1 is Jump, with curves x = t, y = -3t and
            // offset (0, 1).
            Set(anim, "animClipPair", new[] { walk, jump });
            Set(anim, "animXCurves", new[] { Line(2), Line(1) });
            Set(anim, "animYCurves", new[] { Line(1), Line(-3) });
            Set(anim, "animControlNodeName", new[] { "Hand", "Hand" });
            Set(anim, "animControlOffset", new[] { new Vector2(0.5f, 0), new Vector2(0, 1) });
            return animator;
        }

        [Fact]
        public void AnimMotionStoresTheCurveDeltaOfEachFrame()
        {
            var animator = Player();
            var a = AddActionFsm<NewController2dAnimMotion>(animator.gameObject, out PlayMakerFSM fsm);
            var motion = new FsmVector2("motion");
            fsm.FsmVariables.Add(motion);
            a.storeMotion = new FsmVector2 { UseVariable = true, Name = "motion" };
            // The expected (0.2, 0.1) is Walk's curve change over one 0.1 s frame: (2 * 0.1, 1 *
            // 0.1).
            Step(1, 0.1f);
            Near(new Vector2(0.2f, 0.1f), motion.Value);
            // From 0.95 the looping clip wraps past 1 within the frame, and the delta still covers
            // the full 0.1: 0.05 before the wrap and 0.05 after, giving (0.2, 0.1) again.
            animator.Play("Walk", 0, 0.95f);
            Step(1, 0.1f);
            Near(new Vector2(0.2f, 0.1f), motion.Value);
            // The one-shot Jump stops at 1, so only 0.05 of normalized time counts: (1 * 0.05, -3
            // * 0.05) = (0.05, -0.15).
            animator.Play("Jump", 0, 0.95f);
            Step(1, 0.1f);
            Near(new Vector2(0.05f, -0.15f), motion.Value);
            animator.Play("Walk", 0, 0.2f);
            // A negative x scale mirrors the character, and the x of the stored motion changes
            // sign with it.
            animator.transform.localScale = new Vector3(-1, 1, 1);
            Step(1, 0.1f);
            Near(new Vector2(-0.2f, 0.1f), motion.Value);
            animator.transform.localScale = Vector3.one;
            // A speed of -1 negates both components of Walk's (0.2, 0.1).
            a.speed.Value = -1;
            Step(1, 0.1f);
            Near(new Vector2(-0.2f, -0.1f), motion.Value);
            // The negation still holds when the frame crosses the loop wrap.
            animator.Play("Walk", 0, 0.95f);
            Step(1, 0.1f);
            Near(new Vector2(-0.2f, -0.1f), motion.Value);
            a.speed.Value = 1;
            animator.Play("Walk", 0, 0.95f);
            // During the 0.2 s cross-fade both clips count. After the second frame the result
            // equals an even mix of Walk's (0.2, 0.1) and Jump's (0.1, -0.3), which is (0.15,
            // -0.1).
            animator.CrossFade("Jump", 0.2f);
            Step(2, 0.1f);
            Near(new Vector2(0.15f, -0.1f), motion.Value);
        }

        [Fact]
        public void AnimOffsetMovesTheControlNodeByTheWeightedOffsets()
        {
            var animator = Player();
            var hand = new GameObject("Hand").transform;
            hand.parent = animator.transform;
            hand.position = new Vector3(1, 1, 0);
            AddActionFsm<NewController2dAnimOffset>(animator.gameObject, out PlayMakerFSM fsm);
            // With only Walk playing, the node moves by Walk's full offset: (1, 1) + (0.5, 0) =
            // (1.5, 1).
            Step(1, 0.1f);
            Near(new Vector3(1.5f, 1, 0), hand.position);
            // The node is put back first, because the expected value is the start point plus this
            // frame's offsets.
            hand.position = new Vector3(1, 1, 0);
            // Halfway through the 0.2 s fade each offset counts half: (1, 1) + 0.5 * (0.5, 0) +
            // 0.5 * (0, 1) = (1.25, 1.5).
            animator.CrossFade("Jump", 0.2f);
            Step(1, 0.1f);
            Near(new Vector3(1.25f, 1.5f, 0), hand.position);
        }

        [Fact]
        public void FaceTargetFlipsTheScaleTowardTheTargetOrItsRecoverCenter()
        {
            var player = new GameObject("Player");
            var target = new GameObject("Target");
            target.transform.position = new Vector3(-2, 0, 0);
            var counter = new GameObject("Counter");
            counter.transform.position = new Vector3(-5, 0, 0);
            var center = new GameObject("Center").transform;
            center.position = new Vector3(3, 0, 0);
            // The counter object sits left of the player at x -5, but its effect center lies to
            // the right at x 3.
            counter.AddComponent<CounterObject>().effectCenter = center;
            var face = AddActionFsm<NewController2dFaceTarget>(player, out PlayMakerFSM fsm);
            fsm.FsmVariables.Add(new FsmFloat("face") { Value = 1 });
            face.faceDirection = new FsmFloat { UseVariable = true, Name = "face" };
            face.targetGO = target;
            face.isEveryFrame = true;
            // The target at x -2 is on the left, so both the scale and the face variable become
            // -1.
            Step();
            Assert.Equal(-1f, player.transform.localScale.x);
            Assert.Equal(-1f, face.faceDirection.Value);
            // For an object with a CounterObject, the action faces that object's effect center at
            // x 3 rather than the object itself, so both values become 1.
            face.targetGO.Value = counter;
            Step();
            Assert.Equal(1f, player.transform.localScale.x);
            Assert.Equal(1f, face.faceDirection.Value);
            // With a face direction of 0, the scale stays 1 even though the target is on the left
            // again.
            face.faceDirection.Value = 0;
            face.targetGO.Value = target;
            Step();
            Assert.Equal(1f, player.transform.localScale.x);
        }

        [Fact]
        public void BlockInputSetsThePlayerFsmInputVariables()
        {
            var player = new GameObject("Player");
            var playerFsm = player.AddComponent<PlayMakerFSM>();
            playerFsm.FsmVariables.Add(new FsmBool("UsingExternalInput"));
            foreach (string axis in new[] { "ExHoriAxis", "ExVertAxis", "ExAbsorbAxis", "ExGiveAxis" })
                playerFsm.FsmVariables.Add(new FsmFloat(axis) { Value = 0.7f });
            // The blocking action runs in the Director's own FSM and writes into the variables of
            // the player's FSM.
            var block = AddActionFsm<NewController2dBlockInput>(new GameObject("Director"), out PlayMakerFSM fsm);
            block.player = player;
            block.isBlocking = true;
            // A second state runs the same action against an object that has no PlayMakerFSM.
            // Reaching Done shows that this case still finishes instead of stalling or throwing.
            fsm.Fsm.GetState("State").AddTransition("FINISHED", "NoFsm");
            var none = fsm.AddState("NoFsm").AddAction<NewController2dBlockInput>();
            none.player = new GameObject("Bare");
            fsm.Fsm.GetState("NoFsm").AddTransition("FINISHED", "Done");
            fsm.AddState("Done");
            // A single Step is enough to end in Done, so each of the two actions finishes on
            // entry.
            Step();
            Assert.True(playerFsm.FsmVariables.FindFsmBool("UsingExternalInput").Value);
            // Blocking sets the external-input flag and zeroes all four axes, overwriting the 0.7
            // set above.
            foreach (string axis in new[] { "ExHoriAxis", "ExVertAxis", "ExAbsorbAxis", "ExGiveAxis" })
                Assert.Equal(0f, playerFsm.FsmVariables.FindFsmFloat(axis).Value);
            Assert.Equal("Done", fsm.ActiveStateName);
        }

        [Fact]
        public void GetPlayerIKPositionReadsTheJointInWorldOrLocalSpace()
        {
            var player = new GameObject("Player");
            player.transform.position = new Vector3(10, 0, 0);
            var hand = new GameObject("LeftHand").transform;
            hand.parent = player.transform;
            hand.localPosition = new Vector3(1, 2, 0);
            player.AddComponent<CharacterIK2D>().leftHand = hand;
            var get = AddActionFsm<GetPlayerIKPosition>(player, out PlayMakerFSM fsm);
            get.part = IKJointPart.LeftHand;
            get.isEveryFrame = true;
            Step();
            // The world position is the player's (10, 0, 0) plus the hand's local (1, 2, 0).
            Near(new Vector3(11, 2, 0), get.storePosition.Value);
            // With isEveryFrame the action reads again after the parent moves: (0, 5, 0) + (1, 2,
            // 0) = (1, 7, 0).
            player.transform.position = new Vector3(0, 5, 0);
            Step();
            Near(new Vector3(1, 7, 0), get.storePosition.Value);
            // Self space gives the joint's local position, which the parent's move does not
            // affect.
            get.space = Space.Self;
            Step();
            Near(new Vector3(1, 2, 0), get.storePosition.Value);
        }
    }
}

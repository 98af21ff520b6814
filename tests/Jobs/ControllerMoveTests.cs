/*
 * Tests CharacterController2DNew and the PlayMaker actions that move and check it, in scenes built
 * from Box shapes and stepped at 0.02 s by default, as the gravity check shows. A test builds a
 * player over the ground, adds states holding the action under test, and enters them with
 * SetState. It then reads position, collisionFlags, isGrounded and the actions' outputs. The
 * worked positions follow one pattern: a box at rest sits half its size plus a 0.05 skin off the
 * face it touches. Player, Fsm and Add are internal so the jump tests can share them.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Clock.Actions;
using Xunit;

namespace Clock.Tests.Jobs
{
    public class ControllerMoveTests : SceneTest
    {
        // A 1x1 player over a ground whose top is y 0 (resting y: 0.5 + skin 0.05).
        internal static CharacterController2DNew Player(float x, float y)
        {
            // Each call adds its own ground box, 40 wide with its top at y 0, so two players in
            // one scene get two overlapping grounds.
            Box(0, -0.5f, 40, 1);
            var go = new GameObject("Player");
            go.transform.position = new Vector3(x, y, 0);
            return go.AddComponent<CharacterController2DNew>();
        }

        // FSM on the player: an empty start state "Idle", entered at the first step.
        internal static PlayMakerFSM Fsm(Component c)
        {
            var fsm = c.gameObject.AddComponent<PlayMakerFSM>();
            fsm.AddState("Idle");
            return fsm;
        }

        // With ev, the state goes on ev to the state named to (or ev).
        internal static T Add<T>(PlayMakerFSM fsm, string state, string ev = null, string to = null) where T : FsmStateAction, new()
        {
            // Reuses a state that already exists, so several actions can share one state.
            var s = fsm.Fsm.GetState(state) ?? fsm.AddState(state);
            if (ev != null)
            {
                s.AddTransition(ev, to ?? ev);
                // The target state is created when missing, so the transition always has a
                // destination.
                if (fsm.Fsm.GetState(to ?? ev) == null) fsm.AddState(to ?? ev);
            }
            return s.AddAction<T>();
        }

        static void At(Component c, float x, float y)
        {
            // Positions are compared to four decimal places.
            Assert.Equal(x, c.transform.position.x, 4);
            Assert.Equal(y, c.transform.position.y, 4);
        }

        [Fact]
        public void PlayerFallsLandsWalksAndIsBlockedByAWall()
        {
            var c = Player(0, 3);
            // A wall from x 3 to 4, two units high, in the player's path to the right.
            Box(3.5f, 1, 1, 2);
            var fsm = Fsm(c);
            var speed = new FsmVector2();
            Add<NewController2dSimpleMove>(fsm, "Walk").speed = speed;
            var check = Add<NewController2dCheckBlocked>(fsm, "Walk", "BLOCKED");
            check.horiAxis = 1f;
            check.isEveryFrame = true;
            check.blockedEvent = new FsmEvent("BLOCKED");
            // The BLOCKED state keeps pushing at the same speed, so staying put there shows the
            // wall holds.
            Add<NewController2dSimpleMove>(fsm, "BLOCKED").speed = speed;
            // A half-size player facing left (scale -0.5, 0.5) lands and stops the same way.
            var small = Player(-10, 3);
            small.transform.localScale = new Vector3(-0.5f, 0.5f, 1);
            Box(-6.5f, 1, 1, 2);
            var smallFsm = Fsm(small);
            Add<NewController2dSimpleMove>(smallFsm, "Walk").speed = speed;
            Step();
            fsm.SetState("Walk");
            smallFsm.SetState("Walk");
            Step(10);
            float before = c.fallenSpeed;
            Step();
            // One 0.02 s step adds gravity times 0.02 to the fallen speed.
            Assert.Equal(Physics2D.gravity.y * 0.02f, c.fallenSpeed - before, 4);
            Assert.False(c.isGrounded);
            Step(60);
            Assert.True(c.isGrounded);
            Assert.Equal(0f, c.fallenSpeed);
            At(c, 0, 0.55f);
            Assert.True(small.isGrounded);
            // The half-size player rests at 0.25 + 0.05 = 0.3.
            At(small, -10, 0.3f);
            speed.Value = new Vector2(2, 0);
            Step(10);
            // Ten steps at speed 2 move 2 * 0.02 * 10 = 0.4.
            Assert.Equal(0.4f, c.transform.position.x, 4);
            Assert.Equal("Walk", fsm.ActiveStateName);
            Step(60);
            Assert.Equal("BLOCKED", fsm.ActiveStateName);
            Assert.Equal(CollisionFlags.Sides, c.collisionFlags & CollisionFlags.Sides);
            Assert.True(check.isRightBlocked.Value);
            Assert.False(check.isLeftBlocked.Value);
            // The wall's left face at 3, less half-width 0.5 and skin 0.05, gives 2.45. The small
            // player stops at -7 - 0.25 - 0.05 = -7.3, so its negative x scale still counts as a
            // 0.25 half-width.
            At(c, 2.45f, 0.55f);
            Assert.Equal(CollisionFlags.Sides, small.collisionFlags & CollisionFlags.Sides);
            At(small, -7.3f, 0.3f);
        }
        [Fact]
        public void MovePullsTheBoxOutOfOverlapsToSkinWidth()
        {
            var c = Player(0, 0.3f);
            // This wall spans x 0.4 to 1.4 and already overlaps the player by 0.1, and the player
            // also starts 0.25 below its resting height.
            Box(0.9f, 1, 1, 4);
            var fsm = Fsm(c);
            Add<NewController2dMove>(fsm, "Move");
            Step();
            fsm.SetState("Move");
            // With zero motion the move only separates: x = 0.4 - 0.5 - 0.05 = -0.15, y returns to
            // the resting 0.55, and no flags are set.
            At(c, -0.15f, 0.55f);
            Assert.Equal(CollisionFlags.None, c.collisionFlags);
            // A line starting on a face (distance 0) is the nearest hit, though later lines meet a
            // farther face.
            EngineLoop.Clear();
            c = Player(0, 0.55f);
            Box(-0.5f, -0.3f, 1, 1.4f);
            Box(-0.8f, 1.7f, 1, 2.6f);
            fsm = Fsm(c);
            Add<NewController2dMove>(fsm, "Move");
            Step();
            fsm.SetState("Move");
            // The lower box's right face is at 0 and the upper box's at -0.3. The result 0.55 = 0
            // + 0.5 + 0.05 clears the lower box, where the upper face alone would give 0.25.
            At(c, 0.55f, 0.55f);
        }

        [Fact]
        public void WalkingWhileFallingMeetsALedgeAtTheHeightTheFallReaches()
        {
            // The box falls 0.5, past the top of a block 0.1 to its right, and moves 0.3 toward it.
            var c = Player(0, 1.85f);
            Box(1.6f, 0.65f, 2, 1.3f);
            var fsm = Fsm(c);
            var move = Add<NewController2dMove>(fsm, "Move");
            move.isEveryFrame = false;
            move.motion.Value = new Vector2(0.3f, -0.5f);
            Step();
            fsm.SetState("Move");
            Assert.Equal(CollisionFlags.Sides, c.collisionFlags);
            // The fall takes the full 0.5 down to 1.35, leaving the box bottom at 0.85, under the
            // block top at 1.3, so it meets the side. That gives x = 0.6 - 0.5 - 0.05 = 0.05, and
            // only Sides is flagged.
            At(c, 0.05f, 1.35f);
        }

        [Fact]
        public void IgnoreFlagSkipsAnAxisCheckAndAllMovesRaw()
        {
            var c = Player(0, 0.55f);
            Box(1.1f, 1, 1, 2);
            var fsm = Fsm(c);
            var move = Add<NewController2dMove>(fsm, "Move");
            move.isEveryFrame = false;
            Step();
            // The flag is set after the first step, so the player has already settled at the
            // resting 0.55.
            c.ignoreFlag = CharacterController2DNew.IgnoreFlag.Horizontal;
            move.motion.Value = new Vector2(0.3f, -0.1f);
            fsm.SetState("Move");
            Assert.Equal(CollisionFlags.Below, c.collisionFlags);
            // An x of 0.1 puts the right edge on the wall face at 0.6 with no skin gap. The
            // vertical part still stops on the ground and flags Below.
            At(c, 0.1f, 0.55f);
            c.ignoreFlag = CharacterController2DNew.IgnoreFlag.Verticle;
            move.motion.Value = new Vector2(0, -0.3f);
            fsm.SetState("Move");
            Assert.Equal(CollisionFlags.None, c.collisionFlags);
            Assert.False(c.isGrounded);
            // The box ends flush on the ground top at y 0.5 with no skin, unflagged and not
            // grounded. An x of 0.05 has the skin back from the wall face at 0.6.
            At(c, 0.05f, 0.5f);
            c.ignoreFlag = CharacterController2DNew.IgnoreFlag.All;
            move.motion.Value = new Vector2(0, -1);
            fsm.SetState("Move");
            // With All set, the full -1 goes straight into the ground, taking y from 0.5 to -0.5.
            At(c, 0.05f, -0.5f);
        }

        [Fact]
        public void FallOntoSlopeSlidesOnlyWhenSteeperThanSlopeLimit()
        {
            foreach (float limit in new[] { 45f, 70f })
            {
                EngineLoop.Clear();
                // The box's left bottom corner starts over x 0.866 of the unit circle, which is
                // sin 60°, where the circle's surface is tilted 60°. The two limits sit on either
                // side of that angle.
                var c = Player(1.366f, 2);
                new GameObject("Hill").AddComponent<CircleCollider2D>().radius = 1;
                c.slopeLimit = limit;
                var fsm = Fsm(c);
                Add<NewController2dSimpleMove>(fsm, "Fall");
                Step();
                fsm.SetState("Fall");
                Step(21);
                if (limit < 60)
                {
                    // At the 45° limit the box slides off, flagged Below but not grounded, then
                    // rests on the ground beside the circle at 1 + 0.5 + 0.05 = 1.55.
                    Assert.InRange(c.transform.position.x, 1.38f, 1.5f);
                    Assert.Equal(CollisionFlags.Below, c.collisionFlags);
                    Assert.False(c.isGrounded);
                    Step(20);
                    At(c, 1.55f, 0.55f);
                }
                else
                {
                    Assert.True(c.isGrounded);
                    // At the 70° limit it stays grounded on the circle, about 0.5 + 0.5 above its
                    // centre.
                    Assert.InRange(c.transform.position.y, 0.95f, 1.1f);
                    Assert.InRange(c.transform.position.x, 1.36f, 1.42f);
                }
            }
        }

        [Fact]
        public void MoveActionOptionsAndPause()
        {
            var c = Player(0, 0.55f);
            var fsm = Fsm(c);
            var check = Add<NewController2dSimpleMove>(fsm, "Check");
            // isChecking only tests the move: the position stays, Below is flagged, and the
            // controller's checking switch is off again afterwards.
            check.isChecking = true;
            check.isEveryFrame = false;
            check.speed.Value = new Vector2(5, 0);
            var motion = Add<NewController2dSimpleMove>(fsm, "Motion");
            motion.isUsingMotion = true;
            motion.isEveryFrame = false;
            motion.speed.Value = new Vector2(0.1f, 0);
            var move = Add<NewController2dMove>(fsm, "Move");
            move.isInSeconds = true;
            move.motion.Value = new Vector2(2, 0);
            Step();
            fsm.SetState("Check");
            At(c, 0, 0.55f);
            Assert.Equal(CollisionFlags.Below, c.collisionFlags);
            Assert.False(c.isCheckingCollision);
            fsm.SetState("Motion");
            // With isUsingMotion the speed is a per-step move, so one entry moves 0.1.
            Assert.Equal(0.1f, c.transform.position.x, 4);
            fsm.SetState("Move");
            Step(4);
            // In seconds, the move on entering plus four steps make five moves of 2 * 0.02, adding
            // 0.2.
            Assert.Equal(0.3f, c.transform.position.x, 4);
            move.isInSeconds = false;
            // The motion is now per step, yet x stays at 0.3 while timeScale is 0.
            Time.timeScale = 0;
            Step(4);
            Assert.Equal(0.3f, c.transform.position.x, 4);
        }

        [Fact]
        public void CheckMovementFollowsSideFlagAndBlockedSide()
        {
            var c = Player(0, 0.55f);
            Box(1.1f, 1, 1, 2);
            var fsm = Fsm(c);
            var move = Add<NewController2dMove>(fsm, "Move");
            move.isEveryFrame = false;
            move.motion.Value = new Vector2(0.3f, 0);
            var block = Add<NewController2dCheckBlocked>(fsm, "Blocked", "BLOCKED");
            var check = Add<NewController2dCheckMovement>(fsm, "Movement", "VALID");
            // The two actions share one axis and both side flags, so whatever Blocked writes,
            // Movement reads.
            block.horiAxis = check.horiAxis = new FsmFloat();
            block.isLeftBlocked = check.isLeftBlocked = new FsmBool();
            block.isRightBlocked = check.isRightBlocked = new FsmBool();
            block.blockedEvent = new FsmEvent("BLOCKED");
            check.validEvent = new FsmEvent("VALID");
            Step();
            fsm.SetState("Move");
            // The 0.3 move meets the wall at 0.6 and flags Sides.
            Assert.Equal(CollisionFlags.Sides, c.collisionFlags);
            check.horiAxis.Value = 1;
            fsm.SetState("Blocked");
            Assert.Equal("BLOCKED", fsm.ActiveStateName);
            Assert.True(check.isRightBlocked.Value);
            fsm.SetState("Movement");
            // An axis toward the blocked right side sends no VALID, so the state stays Movement.
            Assert.Equal("Movement", fsm.ActiveStateName);
            check.horiAxis.Value = -1;
            fsm.SetState("Movement");
            Assert.Equal("VALID", fsm.ActiveStateName);
            // After two steps in VALID, which holds no move action, the side flag is clear again.
            Step(2);
            Assert.Equal(CollisionFlags.None, c.collisionFlags);
            check.horiAxis.Value = 1;
            fsm.SetState("Movement");
            // With the side flag clear, moving right is valid again.
            Assert.Equal("VALID", fsm.ActiveStateName);
        }

        [Fact]
        public void AxisZeroCountsAsBlockedWithNoSideAndIsNeverValid()
        {
            var c = Player(0, 0.55f);
            var fsm = Fsm(c);
            var block = Add<NewController2dCheckBlocked>(fsm, "Blocked", "BLOCKED");
            var check = Add<NewController2dCheckMovement>(fsm, "Movement", "VALID");
            block.isLeftBlocked = check.isLeftBlocked = new FsmBool();
            block.isRightBlocked = check.isRightBlocked = new FsmBool();
            block.blockedEvent = new FsmEvent("BLOCKED");
            check.validEvent = new FsmEvent("VALID");
            Step();
            // With horiAxis left unset, Movement sends no VALID.
            fsm.SetState("Movement");
            Assert.Equal("Movement", fsm.ActiveStateName);
            block.isLeftBlocked.Value = true;
            fsm.SetState("Blocked");
            Assert.Equal("BLOCKED", fsm.ActiveStateName);
            // Blocked sends its event and clears both sides, including the left flag set true just
            // before.
            Assert.False(block.isLeftBlocked.Value || block.isRightBlocked.Value);
        }

        [Fact]
        public void CheckFallingSendsOverHeightOnlyBeyondTheThreshold()
        {
            var low = Player(-5, 1.5f);
            var high = Player(5, 5);
            foreach (var c in new[] { low, high })
            {
                var fsm = Fsm(c);
                Add<NewController2dSimpleMove>(fsm, "Fall");
                var check = Add<NewController2dCheckFalling>(fsm, "Fall", "OVER");
                // A fall of more than 2 below the last stable position sends OVER.
                check.heightThreshold = -2f;
                check.isEveryFrame = true;
                check.overHeight = new FsmEvent("OVER");
                // Each pass steps once so that player's FSM has entered Idle before Fall is set.
                Step();
                fsm.SetState("Fall");
            }
            Step(60);
            Assert.True(low.isGrounded);
            Assert.Equal(0.55f, low.lastStablePosition.y, 4);
            Assert.Equal("Fall", low.GetComponent<PlayMakerFSM>().ActiveStateName);
            Assert.Equal("OVER", high.GetComponent<PlayMakerFSM>().ActiveStateName);
            // The high player never landed, so its last stable position stays at its start, and
            // OVER came as it fell past 5 - 2 = 3.
            Assert.Equal(5f, high.lastStablePosition.y);
            Assert.InRange(high.transform.position.y, 2.7f, 3f);
        }
    }
}

/*
 * Tests the jump and falling actions of the 2D controller, reusing the Player, Fsm and Add helpers
 * from ControllerMoveTests through a static using. The jump has a launch phase that holds a fixed
 * upward speed for risingTime, followed by flight under gravity, and the first test drives the
 * switch between them by hand. The other tests check single calculations: a jump that cannot fit
 * its time, how the fallen speed is set, and how horizontal input damps motion while falling.
 */
using System;
using System.IO;
using UnityEngine;
using HutongGames.PlayMaker;
using Clock.Actions;
using Xunit;
using static Clock.Tests.Jobs.ControllerMoveTests;

namespace Clock.Tests.Jobs
{
    public class ControllerJumpTests : SceneTest
    {
        [Fact]
        public void JumpFromHeightAndTimeRisesAndLands()
        {
            var c = Player(0, 0.55f);
            var fsm = Fsm(c);
            var motion = new FsmVector2 { Value = new Vector2(0.5f, 0) };
            // motion and max are shared by the init and rising actions, so the launch values
            // computed in Init are what Launch and Air move with.
            FsmFloat max = 2f;
            var init = Add<NewController2dCalculateJumpInitParam>(fsm, "Init", "FINISHED", "Launch");
            init.height = 1f;
            init.time = 1.2f;
            init.motion = motion;
            init.maxMoveSpeed = max;
            init.risingTime = new FsmFloat();
            // The launch speed is held for risingTime, then the character is left to gravity.
            Add<NewController2dSetFallenSpeed>(fsm, "Launch").fallenSpeed = motion;
            Add<NewController2dSimpleMove>(fsm, "Launch").speed = motion;
            Add<NewController2dSimpleMove>(fsm, "Air").speed = motion;
            var rise = Add<NewController2dCalculateJumpRisingParam>(fsm, "Air");
            rise.motion = motion;
            rise.maxMoveSpeed = max;
            rise.horiAnimParam = new FsmFloat();
            rise.vertAnimParam = new FsmFloat();
            Step(1, 0.005f);
            fsm.SetState("Init");
            // Expected values with g = 9.81: falling 1 takes sqrt(2/g) ≈ 0.4515 s, which leaves d
            // ≈ 0.7485 s to rise. Holding speed g(d - f) ≈ 1.487 for f ≈ 0.597 s climbs 0.887, and
            // coasting 0.152 s to the top adds 0.113, for a height of 1.
            double g = 9.81, d = 1.2 - Math.Sqrt(2 / g), f = Math.Sqrt(d * d - 2 / g);
            Assert.Equal("Launch", fsm.ActiveStateName);
            // The input x of 0.5 comes out as the full maxMoveSpeed of 2.
            Assert.Equal(2f, motion.Value.x);
            Assert.Equal(g * (d - f), motion.Value.y, 3);
            Assert.Equal(f, init.risingTime.Value, 4);
            float t = 0, top = 0, topAt = 0;
            // Loops until the player is grounded again. The t > 0.1 condition keeps the grounded
            // start from ending the loop. t is the time since Init, at 0.005 s a step.
            for (int n = 1; !c.isGrounded || t < 0.1f; n++)
            {
                Step(1, 0.005f);
                t = n * 0.005f;
                // Launch ends by hand once risingTime has passed, after which only gravity shapes
                // the arc.
                if (fsm.ActiveStateName == "Launch" && t >= init.risingTime.Value) fsm.SetState("Air");
                if (c.transform.position.y > top) { top = c.transform.position.y; topAt = t; }
            }
            // A horizontal value of 1 matches x running at the full maxMoveSpeed, and the vertical
            // value mirrors the vertical speed.
            Assert.Equal(1f, rise.horiAnimParam.Value);
            Assert.Equal(motion.Value.y, rise.vertAnimParam.Value);
            Assert.InRange(top - 0.55f, 0.95f, 1.02f);
            // The top comes near d ≈ 0.749 s and the landing near 1.2 s, the times the launch was
            // computed for.
            Assert.InRange(topAt, 0.72f, 0.78f);
            Assert.InRange(t, 1.17f, 1.23f);
            Assert.Equal(0.55f, c.transform.position.y, 4);
            // One move a frame, one on entering Launch and one on entering Air.
            Assert.Equal(2 * (t + 0.01f), c.transform.position.x, 3);
        }

        [Fact]
        public void JumpTimeTooShortForHeightIsLoggedAndLeavesMotion()
        {
            var c = Player(0, 0.55f);
            var fsm = Fsm(c);
            var init = Add<NewController2dCalculateJumpInitParam>(fsm, "Init", "FINISHED", "Done");
            init.height = 1f;
            // Falling 1 already takes 0.4515 s, which leaves 0.0485 s to rise. Its square is below
            // 2/g, so f has no real value.
            init.time = 0.5f;
            init.maxMoveSpeed = 2f;
            init.motion = new FsmVector2 { Value = new Vector2(0, 7) };
            init.risingTime = new FsmFloat();
            Step();
            var log = new StringWriter();
            var console = Console.Out;
            // Console output is captured around the state entry so the log line can be checked.
            // The finally block puts the old writer back even if the entry throws.
            Console.SetOut(log);
            try { fsm.SetState("Init"); }
            finally { Console.SetOut(console); }
            Assert.Contains("Can't calculate jump", log.ToString());
            // On failure no event is sent and motion keeps (0, 7).
            Assert.Equal("Init", fsm.ActiveStateName);
            Assert.Equal(new Vector2(0, 7), init.motion.Value);
            init.time.Value = 1.2f;
            fsm.SetState("Init");
            Assert.Equal("Done", fsm.ActiveStateName);
            // An x of 0 stays 0, unlike the 0.5 that became 2 in the jump above.
            Assert.Equal(0f, init.motion.Value.x);
        }

        [Fact]
        public void SetFallenSpeedTakesTheVerticalSpeedOrMotion()
        {
            var c = Player(0, 3);
            var fsm = Fsm(c);
            var speed = Add<NewController2dSetFallenSpeed>(fsm, "Speed");
            var perFrame = Add<NewController2dSetFallenSpeed>(fsm, "Motion");
            speed.fallenSpeed = perFrame.fallenSpeed = new Vector2(9, 0.1f);
            perFrame.isUsingMotion = true;
            Step();
            fsm.SetState("Speed");
            // Without isUsingMotion, the vector's y is taken as the fallen speed.
            Assert.Equal(0.1f, c.fallenSpeed, 4);
            fsm.SetState("Motion");
            // With isUsingMotion, the 0.1 is a per-step amount: 0.1 / 0.02 = 5. Neither action
            // moves the player.
            Assert.Equal(5f, c.fallenSpeed, 4);
            Assert.Equal(3f, c.transform.position.y);
        }

        [Fact]
        public void JumpFallingInputOnlySlowsTowardZero()
        {
            var c = Player(0, 3);
            var fsm = Fsm(c);
            var fall = Add<NewController2dCalculateJumpFallingParam>(fsm, "Fall");
            fall.horiAxis = -1f;
            fall.maxMoveSpeed = 2f;
            fall.faceDirection = 1f;
            fall.motion = new Vector2(1, 0);
            fall.horiAnimParam = new FsmFloat();
            fall.vertAnimParam = new FsmFloat();
            fall.isEveryFrame = true;
            c.fallenSpeed = -3;
            Step();
            fsm.SetState("Fall");
            // Input of -1 against face 1 takes 0.04 off x in one 0.02 s step, which is
            // maxMoveSpeed 2 times 0.02. The y value takes the fallen speed.
            Assert.Equal(new Vector2(0.96f, -3), fall.motion.Value);
            // The horizontal animation value is (0.96 / 2) cubed.
            Assert.Equal(0.48f * 0.48f * 0.48f, fall.horiAnimParam.Value, 5);
            Assert.Equal(-3f, fall.vertAnimParam.Value);
            // It takes 24 more steps to bring x to 0, and the extra steps do not push it negative.
            Step(30);
            Assert.Equal(0f, fall.motion.Value.x);
            fall.faceDirection.Value = -1;
            fall.motion.Value = new Vector2(-1, 0);
            // Input along the facing leaves -1 as it is. The opposing input below slows it by 0.04
            // toward 0.
            Step();
            Assert.Equal(-1f, fall.motion.Value.x);
            fall.horiAxis.Value = 1;
            Step();
            Assert.Equal(-0.96f, fall.motion.Value.x, 5);
        }

        [Fact]
        public void FallingMotionDampsOpposedInputAndCapsTheStep()
        {
            // The action sits on a bare object with no controller and only computes storeMotion.
            var fsm = Fsm(new GameObject("Holder").transform);
            var calc = Add<NewController2dCalculateFallingMotion>(fsm, "Calc");
            calc.motion = new Vector2(4, -1);
            calc.moveSpeed = 2f;
            calc.horiAxis = -1f;
            calc.storeMotion = new FsmVector2();
            Step();
            fsm.SetState("Calc");
            // With opposed input, x comes out as 0.04 and y as a third of the fall.
            Assert.Equal(0.04f, calc.storeMotion.Value.x, 5);
            Assert.Equal(-1f / 3, calc.storeMotion.Value.y, 5);
            calc.horiAxis.Value = 1;
            fsm.SetState("Calc");
            // With input along the motion, the fall stays -1 and x is still 0.04, so x is held to
            // 2 * 0.02 either way.
            Assert.Equal(new Vector2(0.04f, -1), calc.storeMotion.Value);
        }
    }
}

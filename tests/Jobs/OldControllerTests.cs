/*
 * Tests CharacterController2D and the Controller2d FSM actions that steer it, on a player built
 * the way a scene holds it, against boxes made by the fixture's Box helper. Each test adds actions
 * to an FSM on the player, steps the physics, and checks position, velocity, grounding, layer
 * masks and stored results. The cases are falling and landing, walking into a wall, wedged feet,
 * moving with and without gravity, moving to a target, jumping, layer masks, edge and trigger
 * checks, fall detection and cliff height checks.
 */
using System.Reflection;
using UnityEngine;
using HutongGames.PlayMaker;
using Clock.Actions;
using Xunit;

namespace Clock.Tests.Jobs
{
    public class OldControllerTests : SceneTest
    {
        // The player as a scene holds it: body box, head and feet circles (radius 0.5, height 2),
        // their centre lift above the object.
        static CharacterController2D Player(Vector2 at, float lift = 0)
        {
            var go = new GameObject("Player");
            go.transform.position = at;
            go.AddComponent<Rigidbody2D>();
            var body = go.AddComponent<BoxCollider2D>();
            var head = go.AddComponent<CircleCollider2D>();
            var feet = go.AddComponent<CircleCollider2D>();
            body.offset = new Vector2(0, lift);
            head.offset = new Vector2(0, 0.5f + lift);
            feet.offset = new Vector2(0, -0.5f + lift);
            // The head and feet circles are 0.005 wider than the controller's 0.5 radius.
            head.radius = feet.radius = 0.505f;
            var c = go.AddComponent<CharacterController2D>();
            c.radius = 0.5f;
            c.height = 2f;
            c.offset = new Vector2(0, lift);
            // The controller keeps its body, head and feet colliders in private fields, which are
            // set here by reflection.
            foreach (var f in new[] { ("bodyColl", (Collider2D)body), ("headColl", head), ("feetColl", feet) })
                typeof(CharacterController2D).GetField(f.Item1, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(c, f.Item2);
            return c;
        }

        [Fact]
        public void SimpleMoveFallsLandsWalksAndStopsAtAWall()
        {
            Box(0, -1, 20, 1);
            Box(4, 1, 1, 4);
            var c = Player(new Vector2(0, 2));
            var move = AddActionFsm<Controller2dSimpleMove>(c.gameObject, out PlayMakerFSM fsm);
            move.speed = 2f;
            var vel = fsm.Fsm.GetState("State").AddAction<Controller2dGetVelocity>();
            vel.isEveryFrame = true;
            var ground = fsm.Fsm.GetState("State").AddAction<Controller2dCheckGround>();
            ground.layerMasks = new FsmString[] { "Default" };
            ground.isEveryFrame = true;
            Step(5);
            // Five steps in the player is falling, as both the stored downward speed and the
            // height show, and the ground check still answers false.
            Assert.True(vel.storeY.Value < -0.5f && c.transform.position.y < 2f);
            Assert.False(ground.storeResult.Value);
            Step(40);
            float y = c.transform.position.y, x = c.transform.position.x;
            Assert.InRange(y, 0.505f, 0.52f);
            Step(10);
            Assert.Equal(y, c.transform.position.y, 4);
            // On the ground, ten steps at speed 2 add 0.4 to x with the height unchanged, and the
            // stored velocity is (2, 0).
            Assert.Equal(x + 0.4f, c.transform.position.x, 3);
            Assert.Equal(new Vector2(2, 0), vel.storeResult.Value);
            Assert.True(ground.storeResult.Value && c.isGrounded);
            Step(50);
            // The wall stops the walk just short of x = 3 while the height holds.
            Assert.InRange(c.transform.position.x, 2.95f, 3f);
            Assert.Equal(y, c.transform.position.y, 4);
            var to = fsm.AddState("To").AddAction<Controller2dMoveTo>();
            to.targetPosition = new Vector2(2.7f, y);
            fsm.SetState("To");
            Step(5);
            // Moving back to x = 2.7 at the same height finishes within five steps.
            Assert.True(to.Finished);
        }

        [Fact]
        public void PivotAtTheFeetLandsAndDropsTheFallingSpeed()
        {
            Box(0, -1, 20, 1);
            var c = Player(new Vector2(0, 1), 1f);
            AddActionFsm<Controller2dSimpleMove>(c.gameObject, out PlayMakerFSM fsm).speed = 2f;
            Step(40);
            // With lift 1 the colliders sit a unit above the object, so it lands about 1 lower
            // than in the test above; landing clears the falling speed and leaves (2, 0).
            Assert.InRange(c.transform.position.y, -0.495f, -0.48f);
            Assert.Equal(new Vector2(2, 0), c.velocity);
        }

        [Fact]
        public void FeetWedgedBetweenTwoSteepCornersSlideOffTheSteeperOne()
        {
            // The feet (centre 0, 0) touch the right box's corner at 51 degrees, made first, and
            // the left box's at 36, both too steep: the steeper one is kept, so the slide goes left.
            Box(0.9f, -0.82f, 1, 1);
            Box(-0.8f, -0.91f, 1, 1);
            var c = Player(new Vector2(0, 0.5f));
            AddActionFsm<Controller2dSimpleMove>(c.gameObject, out PlayMakerFSM fsm).speed = 0f;
            Step(3);
            Vector2 v = c.GetComponent<Rigidbody2D>().velocity;
            // With no walking speed the only motion is the slide, so the velocity points down and
            // to the left.
            Assert.True(v.x < -0.05f && v.y < -0.05f, v.ToString());
        }

        [Fact]
        public void MoveKeepsVelocityWithoutGravityAndMoveToFinishesAtTheTarget()
        {
            var c = Player(Vector2.zero);
            var move = AddActionFsm<Controller2dMove>(c.gameObject, out PlayMakerFSM fsm, "Move");
            move.moveVector = new Vector2(50, 0);
            var to = fsm.AddState("To").AddAction<Controller2dMoveTo>();
            to.targetPosition = new Vector2(2, 0);
            to.useGravity = false;
            to.maxSpeed = 5f;
            to.finishEvent = new FsmEvent("ARRIVED");
            fsm.Fsm.GetState("To").AddTransition("ARRIVED", "Stop");
            var stop = fsm.AddState("Stop").AddAction<Controller2dStop>();
            Step();
            // The move vector (50, 0) shows up as a velocity of (1, 0), and ten more steps then
            // add exactly 0.2 to x with no gravity pulling the player down.
            Assert.Equal(new Vector2(1, 0), c.velocity);
            float x = c.transform.position.x;
            Step(10);
            Assert.Equal(x + 0.2f, c.transform.position.x, 4);
            fsm.SetState("To");
            Step(40);
            // MoveTo, with a top speed of 5 and no gravity, arrives within 0.1 of x = 2 and sends
            // ARRIVED, and Stop zeroes the velocity so the player stays exactly where it is.
            Assert.Equal("Stop", fsm.ActiveStateName);
            Assert.Equal(2f, c.transform.position.x, 1);
            Assert.Equal(Vector2.zero, c.velocity);
            x = c.transform.position.x;
            Step(5);
            Assert.Equal(new Vector3(x, 0, 0), c.transform.position);
            // The default speed (0.2 a step) slows down for the last 0.1 instead of passing it.
            to.maxSpeed = 10f;
            to.targetPosition = new Vector2(x + 0.3f, 0);
            fsm.SetState("To");
            Step(5);
            Assert.Equal("Stop", fsm.ActiveStateName);
        }

        [Fact]
        public void JumpLeavesTheGroundAndGravityBringsItBack()
        {
            Box(0, -1, 20, 1);
            var c = Player(new Vector2(0, 0.51f));
            c.gameObject.AddComponent<PlayMakerFSM>().AddState("Idle");
            var jump = c.GetComponent<PlayMakerFSM>().AddState("Jump").AddAction<Controller2dMove>();
            jump.moveVector = new Vector2(0, 5);
            jump.perSecond = false;
            jump.isJump = true;
            Step();
            c.GetComponent<PlayMakerFSM>().SetState("Jump");
            Step(10);
            // Ten steps after the push of (0, 5) the player is above 1.2 with gravity already
            // slowing it; 80 more steps bring it back to its start height with zero velocity.
            Assert.True(c.transform.position.y > 1.2f && c.velocity.y < 4f);
            Step(80);
            Assert.Equal(0.51f, c.transform.position.y, 3);
            Assert.Equal(Vector2.zero, c.velocity);
        }

        [Fact]
        public void LayerActionsChooseWhichContactsAndGroundCount()
        {
            Box(0, -1, 20, 1);
            var layer31 = Box(0, -1, 20, 1);   // an unknown name must not stand for layer 31
            layer31.layer = 31;
            var c = Player(new Vector2(0, 0.51f));
            var ground = AddActionFsm<Controller2dCheckGround>(c.gameObject, out PlayMakerFSM fsm);
            ground.layerMasks = new FsmString[] { "NPC", "Unknown" };
            var layer = fsm.AddState("Layer").AddAction<Controller2dIgnoreCollisionLayer>();
            layer.layerNames = new FsmString[] { "Default", "NPC", "Unknown" };
            var all = fsm.AddState("All").AddAction<Controller2dIgnoreAllCollision>();
            var fall = fsm.AddState("Fall").AddAction<Controller2dSimpleMove>();
            fall.speed = 0f;
            Step();
            // Only NPC and the unknown name count as ground, and neither box is on NPC, so the
            // check answers false.
            Assert.False(ground.storeResult.Value);
            Object.DestroyImmediate(layer31);
            ground.layerMasks = new FsmString[] { "Default" };
            fsm.SetState("State");
            // Re-entering the state runs the check on entry, so the result is read without a step.
            Assert.True(ground.storeResult.Value);
            fsm.SetState("Layer");
            // Ignoring Default, NPC and the unknown name clears only bits 0 and 8, so NPC is layer
            // 8 and the unknown name adds nothing.
            Assert.Equal(~((1 << 0) | (1 << 8)), c.layerMask.value);
            layer.ignoreCollision = false;
            layer.layerNames = new FsmString[] { "NPC" };
            fsm.SetState("Layer");
            // Un-ignoring NPC sets bit 8 again on the mask ~(1 | 256) left by the previous entry,
            // which leaves ~1.
            Assert.Equal(~1, c.layerMask.value);
            fsm.SetState("All");
            Assert.Equal(0, c.layerMask.value);
            all.ignoreAllCollision = false;
            fsm.SetState("All");
            // Ignoring all collision gives mask 0, and turning that off gives -1, with every bit
            // set.
            Assert.Equal(-1, c.layerMask.value);
            fsm.SetState("Fall");
            Step(20);
            Assert.Equal(0f, c.velocity.y);
            c.layerMask = ~1;
            Step(10);
            // With Default dropped from the mask the controller no longer counts the floor, so its
            // downward speed builds up while the player's position stays on the floor.
            Assert.True(c.velocity.y < -1.5f);
            Assert.InRange(c.transform.position.y, 0.505f, 0.52f);
        }

        [Fact]
        public void EdgesAndTriggerCoverFollowTheShape()
        {
            var c = Player(new Vector2(3, 1));
            var trigger = Box(3, 0, 2, 2.2f);
            trigger.GetComponent<BoxCollider2D>().isTrigger = true;
            var edge = AddActionFsm<Controller2dGetEdge>(c.gameObject, out PlayMakerFSM fsm);
            var inTrigger = fsm.Fsm.GetState("State").AddAction<Controller2dIsInTrigger>();
            inTrigger.targetTrigger = trigger;
            Step();
            // The edges come from the centre (3, 1), radius 0.5 and height 2: top (3, 2), bottom
            // (3, 0), left 2.5 and right 3.5.
            Assert.Equal(new Vector2(3, 2), edge.storeTop.Value);
            Assert.Equal(new Vector2(3, 0), edge.storeBottom.Value);
            Assert.Equal(new Vector2(2.5f, 1), edge.storeLeft.Value);
            Assert.Equal(new Vector2(3.5f, 1), edge.storeRight.Value);
            Assert.False(inTrigger.storeResult.Value || inTrigger.storeTopResult.Value);
            // The trigger covers the bottom point but not the whole shape or its top.
            Assert.True(inTrigger.storeBottomResult.Value);
            trigger.transform.position = new Vector3(3, 1, 0);
            inTrigger.targetTrigger.Value = null;
            fsm.SetState("State");
            // With no target set, the bottom result goes false.
            Assert.False(inTrigger.storeBottomResult.Value);
            inTrigger.targetTrigger.Value = trigger;
            fsm.SetState("State");
            // Centred on the player, the 2.2-high trigger covers the whole shape and its top.
            Assert.True(inTrigger.storeResult.Value && inTrigger.storeTopResult.Value);
        }

        [Fact]
        public void CheckFallenSendsTheEventOnceBelowTheLastStablePosition()
        {
            Box(-4.5f, -1, 10, 1);
            var c = Player(new Vector2(0, 0.51f));
            var walk = AddActionFsm<Controller2dSimpleMove>(c.gameObject, out PlayMakerFSM fsm);
            walk.speed = 2f;
            var fallen = fsm.Fsm.GetState("State").AddAction<Controller2dCheckFallen>();
            fallen.fallenHeight = 1f;
            fallen.checkFallenSpeed = false;
            fallen.fallenEvent = new FsmEvent("FELL");
            fsm.Fsm.GetState("State").AddTransition("FELL", "Fallen");
            fsm.AddState("Fallen");
            Step(30);
            Assert.Equal("State", fsm.ActiveStateName);
            // After 30 steps on the floor the last stable position is at standing height.
            Assert.InRange(fallen.storeStablePosition.Value.y, 0.45f, 0.52f);
            Step(40);
            Assert.Equal("Fallen", fsm.ActiveStateName);
            Assert.True(fallen.storeIsFallen.Value);
            // After walking off the end and dropping more than fallenHeight 1 below that position,
            // FELL moves the FSM to Fallen, and the stable position kept is the last one near the
            // edge.
            Assert.InRange(fallen.storeStablePosition.Value.x, 0.4f, 1.1f);
        }

        [Fact]
        public void CliffHeightChecksAnswerFalseAndSendNothing()
        {
            var c = Player(Vector2.zero);
            var cliff = new GameObject("Cliff");
            cliff.AddComponent<CliffPoint>();
            var full = AddActionFsm<HangIsFullHeight>(c.gameObject, out PlayMakerFSM fsm);
            var half = fsm.Fsm.GetState("State").AddAction<HangIsHalfHeight>();
            var down = fsm.Fsm.GetState("State").AddAction<DownIsHalfHeight>();
            var downNone = fsm.Fsm.GetState("State").AddAction<DownIsHalfHeight>();
            full.targetGameObject = half.targetGameObject = down.targetGameObject = cliff;
            foreach (var a in new FsmStateAction[] { full, half, down, downNone })
                a.GetType().GetField("sendEvent").SetValue(a, new FsmEvent("YES"));
            full.storeResult.Value = half.storeResult.Value = down.storeResult.Value = downNone.storeResult.Value = true;
            fsm.Fsm.GetState("State").AddTransition("YES", "Yes");
            fsm.AddState("Yes");
            Step();
            // A bare CliffPoint is the target, and the second DownIsHalfHeight has none: every
            // result starts true, yet all of them turn false and no YES transition happens.
            Assert.False(full.storeResult.Value || half.storeResult.Value || down.storeResult.Value || downNone.storeResult.Value);
            Assert.Equal("State", fsm.ActiveStateName);
        }
    }
}

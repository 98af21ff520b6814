/*
 * Exercises cliff climbing. A Cliff builds one trigger object per cliff point,
 * CliffPoint.EvaluateClimb sorts a player's position and facing into Full, Half, Down or None, and
 * the hang-motion actions carry the player to a spot set by the point and an offset. Tests place a
 * cliff and step once so the trigger objects exist. They then find a point's object with PointAt
 * and either hand it to the actions or call it directly. Heights and side offsets are measured
 * from the point to the player's position.
 */
using System.Collections.Generic;
using UnityEngine;
using HutongGames.PlayMaker;
using Clock.Actions;
using Xunit;

namespace Clock.Tests.Jobs;

public class CliffTests : SceneTest
{
    // A cliff at pos with a Left point (dirSignal +1) at (1, 0) and a Right point (-1) at (-1, 0).
    static Cliff NewCliff(Vector3 pos)
    {
        var go = new GameObject("Cliff");
        go.transform.position = pos;
        go.AddComponent<BoxCollider2D>().isTrigger = true;
        var cliff = go.AddComponent<Cliff>();
        cliff.cliffPointList = new List<CliffPointInfo> {
            new CliffPointInfo { offset = new Vector2(1, 0), dir = CliffDir.Left },
            new CliffPointInfo { offset = new Vector2(-1, 0), dir = CliffDir.Right } };
        return cliff;
    }

    static GameObject PointAt(Vector2 p)
    {
        // Returns the object of the first overlapping collider tagged CliffArea, which is how the
        // tests reach a point's trigger. It returns null when no trigger covers p, as when a point
        // is switched off or p lies outside the radius.
        foreach (var c in Physics2D.OverlapPointAll(p))
            if (c.CompareTag("CliffArea")) return c.gameObject;
        return null;
    }

    [Fact]
    public void FullClimbEventThenHangMotionReachesTheHangPoint()
    {
        NewCliff(new Vector3(3, 2));
        var player = Rig.Player(new Vector3(4, 2.5f));
        // The first step builds the point triggers, so PointAt only finds them after it.
        Step();
        var fsm = player.AddComponent<PlayMakerFSM>();
        var result = new FsmBool("result") { Value = true };
        fsm.FsmVariables.Add(result);
        fsm.FsmVariables.Add(new FsmFloat("face") { Value = 1 });
        fsm.FsmVariables.Add(new FsmVector2("motion"));
        // The player faces +1 toward the Left point at (4, 2), which is the cliff position plus
        // the (1, 0) offset.
        fsm.FsmVariables.Add(new FsmGameObject("cliff") { Value = PointAt(new Vector2(4.2f, 2)) });
        // FULL goes to Hang and HALF goes to Half. While neither fires, the state stays Check and
        // tests again each frame.
        var check = fsm.AddState("Check").AddTransition("FULL", "Hang").AddTransition("HALF", "Half").AddAction<NewController2dCheckCliffClimb>();
        check.cliffGameObject = Rig.V<FsmGameObject>("cliff");
        check.faceDirection = Rig.V<FsmFloat>("face");
        check.storeResult = Rig.V<FsmBool>("result");
        check.fullClimbEvent = new FsmEvent("FULL");
        check.halfClimbEvent = new FsmEvent("HALF");
        check.isEveryFrame = true;
        var hang = fsm.AddState("Hang").AddTransition("HUNG", "Hung");
        var calc = hang.AddAction<NewController2dCalculateHangMotion>();
        calc.cliffGameObject = Rig.V<FsmGameObject>("cliff");
        calc.faceDirection = Rig.V<FsmFloat>("face");
        calc.time = 0.1f;
        calc.offset = new Vector2(-0.3f, -0.8f);
        calc.storeMotion = Rig.V<FsmVector2>("motion");
        calc.finishedEvent = new FsmEvent("HUNG");
        hang.AddAction<NewController2dMove>().motion = Rig.V<FsmVector2>("motion");
        fsm.AddState("Half");
        fsm.AddState("Hung");

        // Above the point is Down height: no event, result false.
        Step();
        Assert.Equal("Check", fsm.ActiveStateName);
        Assert.False(result.Value);
        // Standing 0.8 under the point at y 2 is far enough below for a full climb.
        player.transform.position = new Vector3(4, 1.2f);
        Step();
        Assert.Equal("Hang", fsm.ActiveStateName);
        Assert.True(result.Value);
        // Eight steps outlast the 0.1 s hang motion, and its finished event moves the state to
        // Hung. The end spot is the point (4, 2) plus the offset (-0.3, -0.8), giving (3.7, 1.2),
        // unmirrored because face is +1.
        Step(8);
        Assert.Equal("Hung", fsm.ActiveStateName);
        Assert.Equal(3.7f, player.transform.position.x, 3);
        Assert.Equal(1.2f, player.transform.position.y, 3);
    }

    [Fact]
    public void EvaluateClimbGivesTheTypeByHeightAndFacing()
    {
        NewCliff(Vector3.zero);
        var player = Rig.Player(Vector3.zero);
        Step();
        var left = PointAt(new Vector2(1, 0)).GetComponent<CliffPoint>();
        var right = PointAt(new Vector2(-1, 0)).GetComponent<CliffPoint>();
        var c = player.GetComponent<CharacterController2DNew>();
        // Places the player at an offset from the point and evaluates it there, so each case below
        // reads as height and side relative to the point.
        CliffPoint.ClimbType At(CliffPoint p, float x, float y, float face)
        {
            player.transform.position = p.transform.position + new Vector3(x, y);
            return p.EvaluateClimb(c, face);
        }
        Assert.Equal(1f, left.dirSignal);
        Assert.Equal(-1f, right.dirSignal);
        // At 0.71 below, a facing that matches the point's dirSignal gives Full and the opposite
        // facing gives None. At 0.704 below the climb is only Half, so the Full boundary lies
        // between those two depths.
        Assert.Equal(CliffPoint.ClimbType.Full, At(left, 0, -0.71f, 1));
        Assert.Equal(CliffPoint.ClimbType.None, At(left, 0, -0.71f, -1));
        Assert.Equal(CliffPoint.ClimbType.Full, At(right, 0, -0.71f, -1));
        Assert.Equal(CliffPoint.ClimbType.Half, At(left, 0, -0.704f, 1));
        // 0.3 above is under the 0.35 that Down needs, so the result is None.
        Assert.Equal(CliffPoint.ClimbType.None, At(right, 0, 0.3f, 1));
        // Down from 0.35 up, if the player's far half reaches past the point on its side.
        Assert.Equal(CliffPoint.ClimbType.Down, At(left, -0.4f, 0.35f, -1));
        Assert.Equal(CliffPoint.ClimbType.None, At(left, -0.6f, 0.35f, 1));
        Assert.Equal(CliffPoint.ClimbType.Down, At(right, 0.4f, 1, 1));
    }

    [Fact]
    public void TriggersAreBuiltPerPointAndSetCliffActiveTogglesThem()
    {
        var cliff = NewCliff(new Vector3(0, 5));
        cliff.triggerRadius = 0.25f;
        // Called before the first step, this leaves point 0's trigger in place, as the assertions
        // below show.
        cliff.SetCliffActive(0, false);
        Step();
        var t = PointAt(new Vector2(1, 5));
        Assert.NotNull(t);
        var circle = t.GetComponent<CircleCollider2D>();
        Assert.True(circle.isTrigger);
        Assert.Equal(0.25f, circle.radius);
        // This spot is 0.3 from the centre, outside the 0.25 radius.
        Assert.Null(PointAt(new Vector2(1, 5.3f)));
        cliff.SetCliffActive(1, false);
        // Index 2 is past the two points and the call does not throw. Switching off point 1
        // removes only its trigger and leaves point 0's object active.
        cliff.SetCliffActive(2, false);
        Assert.Null(PointAt(new Vector2(-1, 5)));
        Assert.True(t.activeSelf);
    }

    [Fact]
    public void HalfHangStartsTheClimbClipAtTheCurrentHeight()
    {
        NewCliff(Vector3.zero);
        var player = Rig.Player(new Vector3(0.4f, -0.5f));
        Rig.Clip(player, "Climb", 1, 1, 2);
        Step();
        var fsm = player.AddComponent<PlayMakerFSM>();
        var percent = new FsmFloat("percent");
        var motion = new FsmVector2("motion");
        fsm.FsmVariables.Add(percent);
        fsm.FsmVariables.Add(motion);
        var s = fsm.AddState("Half");
        var calc = s.AddAction<NewController2dCalculateHalfHangMotion>();
        // This is the Right point at (-1, 0). With face -1, the offset's x is mirrored.
        calc.cliffGameObject = PointAt(new Vector2(-1, 0));
        calc.faceDirection = -1f;
        calc.time = 0.1f;
        calc.offset = new Vector2(0.5f, -1);
        calc.storeMotion = Rig.V<FsmVector2>("motion");
        calc.halfClimbPercent = Rig.V<FsmFloat>("percent");
        s.AddAction<NewController2dMove>().motion = Rig.V<FsmVector2>("motion");
        Step(8);
        // Height 0.5 over the offset is a quarter of the clip; its start (0.25, 0.5) is added to
        // the offset, then x is mirrored: the point -1 + (-0.75, -0.5).
        Assert.Equal(0.25f, percent.Value, 3);
        Assert.Equal(-1.75f, player.transform.position.x, 3);
        Assert.Equal(-0.5f, player.transform.position.y, 3);
        // Once the motion is done, the stored step is zero.
        Assert.Equal(Vector2.zero, motion.Value);
    }
}

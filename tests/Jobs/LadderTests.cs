using System.Reflection;
using UnityEngine;
using HutongGames.PlayMaker;
using Clock.Actions;
using Xunit;

namespace Clock.Tests.Jobs;

static class Rig
{
    public static T V<T>(string name) where T : NamedVariable, new() { return new T { UseVariable = true, Name = name }; }

    public static GameObject Player(Vector3 pos)
    {
        var go = new GameObject("Player");
        go.transform.position = pos;
        go.AddComponent<CharacterController2DNew>();
        return go;
    }

    // A CharacterAnimation holding one clip with linear x/y curves ending at (x, y) at time t.
    public static CharacterAnimation Clip(GameObject go, string name, float t, float x, float y)
    {
        var anim = go.AddComponent<CharacterAnimation>();
        Set(anim, "animClipPair", new[] { new AnimationClip(name, t) });
        Set(anim, "animXCurves", new[] { new AnimationCurve(new Keyframe(0, 0, x / t, x / t), new Keyframe(t, x, x / t, x / t)) });
        Set(anim, "animYCurves", new[] { new AnimationCurve(new Keyframe(0, 0, y / t, y / t), new Keyframe(t, y, y / t, y / t)) });
        return anim;
    }

    public static void Add(PlayMakerFSM fsm, params NamedVariable[] vs)
    {
        foreach (var v in vs) fsm.FsmVariables.Add(v);
    }

    static void Set(object o, string field, object value)
    {
        typeof(CharacterAnimation).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);
    }
}

public class LadderTests : SceneTest
{
    static GameObject NewLadder(Vector3 pos, Ladder.LadderDirection dir)
    {
        var go = new GameObject("Ladder");
        go.transform.position = pos;
        var box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(1, 4);
        box.isTrigger = true;
        go.AddComponent<Ladder>().ladderDirection = dir;
        return go;
    }

    [Fact]
    public void ClimbInputOnTheLadderClimbsTurnsToItAndLeavingSendsOut()
    {
        var ladder = NewLadder(new Vector3(5, 0), Ladder.LadderDirection.Left);
        var player = Rig.Player(new Vector3(5.6f, 0));
        var fsm = player.AddComponent<PlayMakerFSM>();
        var face = new FsmFloat("face") { Value = 1 };
        Rig.Add(fsm, face, new FsmVector2("motion"));

        var check = fsm.AddState("Ground").AddTransition("CLIMB", "Align").AddAction<NewController2dCheckClimbStair>();
        check.ladderGO = ladder;
        check.vertAxis = 1f;
        check.jumpInput = false;
        check.sendEvent = new FsmEvent("CLIMB");

        var align = fsm.AddState("Align").AddTransition("ALIGNED", "Climb");
        align.AddAction<NewController2dMove>().motion = Rig.V<FsmVector2>("motion");
        var calc = align.AddAction<NewController2dCalculateClimbStairMotion>();
        calc.ladderGO = ladder;
        calc.faceDirection = Rig.V<FsmFloat>("face");
        calc.time = 0.1f;
        calc.offset = new Vector2(0.2f, 0);
        calc.storeMotion = Rig.V<FsmVector2>("motion");
        calc.finishedEvent = new FsmEvent("ALIGNED");

        var inCheck = fsm.AddState("Climb").AddTransition("OUT", "Off").AddAction<NewController2dCheckInStair>();
        inCheck.ladderGO = ladder;
        inCheck.faceDirection = Rig.V<FsmFloat>("face");
        inCheck.xOffset = 0.5f;
        inCheck.result = false;
        inCheck.outEvent = new FsmEvent("OUT");
        inCheck.isEveryFrame = true;
        fsm.AddState("Off");

        // Up with the pivot off the ladder, then on it with no input: no climb. Jump climbs.
        Step(2);
        player.transform.position = new Vector3(5.3f, 0);
        check.vertAxis.Value = 0;
        Step();
        Assert.Equal("Ground", fsm.ActiveStateName);
        check.jumpInput.Value = true;
        Step(10);
        Assert.Equal("Climb", fsm.ActiveStateName);
        Assert.Equal(-1f, face.Value);
        Assert.Equal(-1f, player.transform.localScale.x);
        Assert.Equal(4.8f, player.transform.position.x, 3);
        Assert.True(inCheck.result.Value);

        // lastStablePosition trails the position by one frame while on the ladder.
        player.transform.position = new Vector3(4.8f, 1);
        Step();
        player.transform.position = new Vector3(4.8f, 1.5f);
        Step();
        Assert.Equal(new Vector3(4.8f, 1), player.GetComponent<CharacterController2DNew>().lastStablePosition);

        // The probe sits xOffset behind the facing: x 3.9 facing left probes 4.4, off the ladder.
        player.transform.position = new Vector3(3.9f, 0);
        Step();
        Assert.Equal("Off", fsm.ActiveStateName);
        Assert.False(inCheck.result.Value);
    }

    [Fact]
    public void TopAreaIsBuiltAtTheLadderTopAndFollowsCanReachTop()
    {
        var ladder = NewLadder(new Vector3(1, 2), Ladder.LadderDirection.Both);
        ladder.GetComponent<BoxCollider2D>().offset = new Vector2(0, 1);
        ladder.transform.localScale = new Vector3(2, 2, 1);
        Step();
        var top = ladder.transform.Find("Top Area");
        Assert.Equal("ClimbTopArea", top.tag);
        Assert.Equal(new Vector3(1, 8), top.position);
        var box = top.GetComponent<BoxCollider2D>();
        Assert.True(box.isTrigger);
        Assert.Equal(new Vector2(1, 0.3f), box.size);
        ladder.GetComponent<Ladder>().canReachTop = false;
        Step();
        Assert.False(box.enabled);
        // A ladder object with another collider gets the box it is measured by.
        var round = new GameObject("Round");
        round.AddComponent<CircleCollider2D>().isTrigger = true;
        round.AddComponent<Ladder>();
        Step();
        Assert.NotNull(round.transform.Find("Top Area"));
    }

    static PlayMakerFSM DownFsm(GameObject player, GameObject top, float face, out FsmFloat faceVar)
    {
        var fsm = player.AddComponent<PlayMakerFSM>();
        faceVar = new FsmFloat("face") { Value = face };
        Rig.Add(fsm, faceVar, new FsmVector2("motion"), new FsmGameObject("top") { Value = top });
        var s = fsm.AddState("Top").AddTransition("DOWN", "Down");
        var check = s.AddAction<NewController2dCheckDownStair>();
        check.ladderTopGO = Rig.V<FsmGameObject>("top");
        check.ladderGO = new FsmGameObject();
        check.vertAxis = -1f;
        check.sendEvent = new FsmEvent("DOWN");
        s = fsm.AddState("Down").AddTransition("DONE", "Done");
        s.AddAction<NewController2dMove>().motion = Rig.V<FsmVector2>("motion");
        var move = fsm.AddState("Done").AddAction<NewController2dMove>();
        move.motion = Rig.V<FsmVector2>("motion");
        move.isEveryFrame = false;
        return fsm;
    }

    [Fact]
    public void DownInputTakesTheLadderFromItsTopAndClimbDownReachesTheTarget()
    {
        var ladder = NewLadder(new Vector3(0, 0), Ladder.LadderDirection.Right);
        var player = Rig.Player(new Vector3(0.2f, 2.6f));
        player.transform.localScale = new Vector3(-1, 1, 1);
        Rig.Clip(player, "ClimbStairUp", 0.2f, 0.4f, 1.5f);
        Step();
        var top = ladder.transform.Find("Top Area").gameObject;
        var fsm = DownFsm(player, top, -1, out FsmFloat face);
        var down = fsm.Fsm.GetState("Down").AddAction<NewController2dCalculateClimbDownMotion>();
        down.ladderTopGO = Rig.V<FsmGameObject>("top");
        down.faceDirection = Rig.V<FsmFloat>("face");
        down.offset = new Vector2(0.1f, 0);
        down.storeMotion = Rig.V<FsmVector2>("motion");
        down.finishedEvent = new FsmEvent("DONE");
        Step();
        Assert.Equal("Down", fsm.ActiveStateName);
        Assert.Same(ladder, ((NewController2dCheckDownStair)fsm.FsmStates[0].Actions[0]).ladderGO.Value);
        Assert.Equal(1f, face.Value);
        Assert.Equal(1f, player.transform.localScale.x);
        Step(15);
        Assert.Equal("Done", fsm.ActiveStateName);
        // Top at y 2: 2 - 0.15 - skin 0.05 - half height 0.5 = 1.3; x = 0.1 * face.
        Assert.Equal(0.1f, player.transform.position.x, 3);
        Assert.Equal(1.3f, player.transform.position.y, 3);
    }

    [Fact]
    public void ClimbUpKeepsTheClipEndXMirroredByFacingAndLiftsToTheTop()
    {
        var ladder = NewLadder(new Vector3(0, 0), Ladder.LadderDirection.Both);
        var player = Rig.Player(new Vector3(0, 0.5f));
        Rig.Clip(player, "ClimbStairUp", 0.2f, 0.4f, 1.5f);
        Step();
        var top = ladder.transform.Find("Top Area").gameObject;
        var fsm = DownFsm(player, top, -1, out FsmFloat face);
        fsm.Fsm.StartState = "Down";
        var up = fsm.Fsm.GetState("Down").AddAction<NewController2dCalculateClimbUpMotion>();
        up.ladderTopGO = Rig.V<FsmGameObject>("top");
        up.faceDirection = Rig.V<FsmFloat>("face");
        up.storeMotion = Rig.V<FsmVector2>("motion");
        up.finishedEvent = new FsmEvent("DONE");
        Step(20);
        Assert.Equal("Done", fsm.ActiveStateName);
        Assert.Equal(-1f, face.Value);
        // Target: the clip's end x (-0.4 facing left), top 2 + half height 0.5 + half skin.
        Assert.Equal(-0.4f, player.transform.position.x, 3);
        Assert.Equal(2.525f, player.transform.position.y, 3);
    }
}

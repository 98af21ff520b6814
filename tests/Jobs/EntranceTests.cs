/*
 * Tests the player FSM actions that carry a 2D controller through an AreaEntrance door. The
 * entrance actions read the door through the "door" variable that NewFsm wires in. The enter
 * action waits until the blockable variable is empty and, for background doors, until the Enter
 * button is pressed; the switch action then sends an event by entrance type. The other actions
 * steer the stored motion toward the in or out point, test arrival, set the facing sign in scaleX
 * and look a door up by name.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Clock.Actions;
using Xunit;

namespace Clock.Tests.Jobs;

public class EntranceTests : SceneTest
{
    static AreaEntrance Door(AreaEntrance.EntranceType type, string linked = null)
    {
        var go = new GameObject("Door");
        go.AddComponent<BoxCollider2D>().isTrigger = true;
        var e = go.AddComponent<AreaEntrance>();
        e.type = type;
        // The in and out points are local to the door and follow its position and scale. At (1, 1)
        // with scale 2, in (1, 0) lands at (3, 1) and out (-2, 0) at (-3, 1).
        e.inPosition = new Vector3(-1, 0.3f);
        e.outPosition = new Vector3(2, 0);
        e.linkedEntranceName = linked;
        return e;
    }

    static PlayMakerFSM NewFsm(GameObject player, GameObject door, params FsmStateAction[] actions)
    {
        var fsm = player.AddComponent<PlayMakerFSM>();
        fsm.FsmVariables.Add(new FsmGameObject("door") { Value = door });
        fsm.FsmVariables.Add(new FsmGameObject("block"));
        // scaleX starts at 1, and the fix action overwrites it with a signed facing.
        fsm.FsmVariables.Add(new FsmFloat("scaleX") { Value = 1 });
        fsm.FsmVariables.Add(new FsmVector3("fixed"));
        foreach (var a in actions)
        {
            // Every public field named areaGO or entranceGO is pointed at the "door" variable, so
            // each action finds the same door.
            foreach (var f in a.GetType().GetFields())
                if (f.Name == "areaGO" || f.Name == "entranceGO") f.SetValue(a, Rig.V<FsmGameObject>("door"));
        }
        return fsm;
    }

    [Fact]
    public void SideEntranceOpensWhenUnblockedAndWalksToTheInPoint()
    {
        var door = Door(AreaEntrance.EntranceType.Left);
        var player = Rig.Player(new Vector3(2, 0.5f));
        var enter = FsmState.NewAction<NewController2dEnterArea>();
        enter.blockableGO = Rig.V<FsmGameObject>("block");
        enter.buttonName = "Enter";
        enter.finishEvent = new FsmEvent("ENTER");
        var sw = FsmState.NewAction<NewController2dChangeAreaSwitch>();
        sw.leftOrRightEvent = new FsmEvent("SIDE");
        var fix = FsmState.NewAction<NewController2dFixTransformWithEntrance>();
        fix.scaleX = Rig.V<FsmFloat>("scaleX");
        var rot = FsmState.NewAction<NewController2dRotateMotionToEntrance>();
        rot.motion = new Vector2(0, 0.1f);
        rot.storedFixedMotion = Rig.V<FsmVector3>("fixed");
        var reach = FsmState.NewAction<NewController2dIsReachEntrance>();
        reach.finishedEvent = new FsmEvent("REACHED");
        var fsm = NewFsm(player, door.gameObject, enter, sw, fix, rot, reach);
        fsm.AddState("Wait", enter).AddTransition("ENTER", "Switch");
        fsm.AddState("Switch", sw).AddTransition("SIDE", "Enter");
        fsm.AddState("Enter", fix, rot, reach).AddTransition("REACHED", "Inside");
        fsm.AddState("Inside");
        var block = fsm.FsmVariables.GameObjectVariables[1];
        block.Value = door.gameObject;
        // While the block variable holds the door, entering waits. A side door needs no button
        // once it is unblocked.
        Step(2);
        Assert.Equal("Wait", fsm.ActiveStateName);
        block.Value = null;
        var c = player.GetComponent<CharacterController2DNew>();
        for (int i = 0; i < 40 && fsm.ActiveStateName != "Inside"; i++)
        {
            Step();
            c.Move(rot.storedFixedMotion.Value);
            // The motion (0, 0.1) is turned toward the in point at x -1 from x 2, which gives
            // (-0.1, 0). Three units at 0.1 per step takes about 30 of the 40 allowed steps.
            if (i == 0) Assert.Equal(new Vector3(-0.1f, 0), rot.storedFixedMotion.Value);
        }
        Assert.Equal("Inside", fsm.ActiveStateName);
        // Entering a Left door sets the facing to -1.
        Assert.Equal(-1f, fix.scaleX.Value);
        // Side entrances move only along x: the in point's height 0.3 is ignored.
        Assert.Equal(-1f, c.footPosition.x, 3);
        Assert.Equal(0f, c.footPosition.y, 3);
    }

    [Fact]
    public void BackgroundEntranceNeedsTheButtonAndNoBlockable()
    {
        var door = Door(AreaEntrance.EntranceType.Background);
        var player = new GameObject("Player");
        var enter = FsmState.NewAction<NewController2dEnterArea>();
        enter.blockableGO = Rig.V<FsmGameObject>("block");
        enter.buttonName = "Enter";
        enter.finishEvent = new FsmEvent("ENTER");
        var sw = FsmState.NewAction<NewController2dChangeAreaSwitch>();
        sw.backgroundEvent = new FsmEvent("BG");
        var fsm = NewFsm(player, door.gameObject, enter, sw);
        fsm.AddState("Wait", enter).AddTransition("ENTER", "Switch");
        fsm.AddState("Switch", sw).AddTransition("BG", "Back");
        fsm.AddState("Back");
        // Background doors need both: with the blockable set the press does nothing, and with it
        // clear nothing happens until Enter is pressed.
        Step(2);
        enter.blockableGO.Value = door.gameObject;
        EngineLoop.PressButton("Enter");
        Step();
        Assert.Equal("Wait", fsm.ActiveStateName);
        enter.blockableGO.Value = null;
        Step();
        Assert.Equal("Wait", fsm.ActiveStateName);
        EngineLoop.PressButton("Enter");
        Step();
        Assert.Equal("Back", fsm.ActiveStateName);
    }

    [Fact]
    public void MotionIsSteeredToTheInOrOutPointUntilReached()
    {
        var door = Door(AreaEntrance.EntranceType.Background);
        door.transform.position = new Vector3(1, 1);
        door.transform.localScale = new Vector3(2, 2, 1);
        door.inPosition = new Vector3(1, 0);
        door.outPosition = new Vector3(-2, 0);
        var player = Rig.Player(Vector3.zero);
        var c = player.GetComponent<CharacterController2DNew>();
        var rot = FsmState.NewAction<NewController2dRotateMotionToEntrance>();
        rot.motion = new Vector2(0.3f, 0.4f);
        rot.storedFixedMotion = Rig.V<FsmVector3>("fixed");
        var reach = FsmState.NewAction<NewController2dIsReachEntrance>();
        reach.tolerence = 0.1f;
        reach.finishedEvent = new FsmEvent("REACHED");
        var rotOut = FsmState.NewAction<NewController2dRotateMotionToEntrance>();
        rotOut.type = NewController2dRotateMotionToEntrance.RotateType.Exiting;
        rotOut.motion = new Vector2(0.5f, 0);
        rotOut.storedFixedMotion = Rig.V<FsmVector3>("fixed");
        var reachOut = FsmState.NewAction<NewController2dIsReachEntrance>();
        reachOut.type = NewController2dIsReachEntrance.ReachType.Exiting;
        reachOut.finishedEvent = new FsmEvent("REACHED");
        var fsm = NewFsm(player, door.gameObject, rot, reach, rotOut, reachOut);
        fsm.AddState("Go", rot, reach).AddTransition("REACHED", "In");
        fsm.AddState("In");
        fsm.AddState("Out", rotOut, reachOut).AddTransition("REACHED", "Done");
        fsm.AddState("Done");
        var fixedMotion = fsm.FsmVariables.Vector3Variables[0];

        // Already at the in point: the motion is left as it was.
        c.footPosition = new Vector3(3, 1);
        fixedMotion.Value = new Vector3(9, 9, 9);
        Step();
        Assert.Equal("In", fsm.ActiveStateName);
        Assert.Equal(new Vector3(9, 9, 9), fixedMotion.Value);

        c.footPosition = new Vector3(0, -3);
        fsm.SetState("Go");
        // From (0, -3) the offset to (3, 1) is (3, 4), length 5. The motion length 0.5 along it
        // gives (0.3, 0.4).
        Assert.Equal(0.3f, fixedMotion.Value.x, 4);
        Assert.Equal(0.4f, fixedMotion.Value.y, 4);
        c.footPosition = new Vector3(3, 1.05f);
        // The remaining offset (0, -0.05) is shorter than the motion, so it becomes the motion,
        // and it is inside tolerance 0.1.
        Step();
        Assert.Equal("In", fsm.ActiveStateName);
        Assert.Equal(-0.05f, fixedMotion.Value.y, 4);

        // A Right entrance exits leftwards toward the out point (-3, 1); reach checks x only.
        door.type = AreaEntrance.EntranceType.Right;
        fsm.SetState("Out");
        // Exiting a Right door steers the 0.5 motion leftward toward the out point. Reach compares
        // x only, so a foot at y 5 still counts.
        Assert.Equal(new Vector3(-0.5f, 0), fixedMotion.Value);
        c.footPosition = new Vector3(-3, 5);
        Step();
        Assert.Equal("Done", fsm.ActiveStateName);
        Assert.True(rotOut.Finished);
    }

    [Fact]
    public void FixTransformSetsFacingPerTypeAndSnapsTheFootOnExit()
    {
        var door = Door(AreaEntrance.EntranceType.Background);
        var player = Rig.Player(new Vector3(-2, 0.5f));
        var c = player.GetComponent<CharacterController2DNew>();
        var fixIn = FsmState.NewAction<NewController2dFixTransformWithEntrance>();
        fixIn.scaleX = Rig.V<FsmFloat>("scaleX");
        var fixOut = FsmState.NewAction<NewController2dFixTransformWithEntrance>();
        fixOut.scaleX = Rig.V<FsmFloat>("scaleX");
        fixOut.type = NewController2dFixTransformWithEntrance.ChangeType.Exiting;
        var fsm = NewFsm(player, door.gameObject, fixIn, fixOut);
        fsm.AddState("In", fixIn);
        fsm.AddState("Out", fixOut);
        var scaleX = fsm.FsmVariables.FindFsmFloat("scaleX");
        scaleX.Value = -2;
        Step();
        // Entering a Background door keeps scaleX's magnitude and makes it positive.
        Assert.Equal(2f, scaleX.Value);
        door.type = AreaEntrance.EntranceType.Right;
        fsm.SetState("Out");
        // Exiting a Right door faces -2 and places the foot on the in point (-1, 0.3). Exiting a
        // Left door faces +2.
        Assert.Equal(-2f, scaleX.Value);
        Assert.Equal(-1f, c.footPosition.x);
        Assert.Equal(0.3f, c.footPosition.y, 4);
        door.type = AreaEntrance.EntranceType.Left;
        fsm.SetState("Out");
        Assert.Equal(2f, scaleX.Value);
    }

    [Fact]
    public void LastEntranceIsFoundByLinkedNameElseExit()
    {
        // Door A links to B, and door d links to D. The lookup for "D" finds d through its linked
        // name.
        Door(AreaEntrance.EntranceType.Left, "B").entranceName = "A";
        var d = Door(AreaEntrance.EntranceType.Right, "D");
        var holder = new GameObject("Holder");
        var a = AddActionFsm<NewController2dCheckLastEntrance>(holder, out PlayMakerFSM fsm, "Check");
        fsm.FsmStates[0].AddTransition("FINISHED", "Found").AddTransition("EXIT", "Exit");
        fsm.AddState("Found");
        fsm.AddState("Exit");
        a.lastEntranceName = new FsmString { Value = "D" };
        a.storeEntranceGO = new FsmGameObject();
        a.exitEvent = new FsmEvent("EXIT");
        Step();
        Assert.Equal("Found", fsm.ActiveStateName);
        Assert.Same(d.gameObject, a.storeEntranceGO.Value);
        a.lastEntranceName.Value = "A";
        // No door links "A", so EXIT is sent and the stored door from the earlier search stays. An
        // empty name also ends in Exit.
        fsm.SetState("Check");
        Assert.Equal("Exit", fsm.ActiveStateName);
        Assert.Same(d.gameObject, a.storeEntranceGO.Value);
        fsm.SetState("Found");
        a.lastEntranceName.Value = "";
        fsm.SetState("Check");
        Assert.Equal("Exit", fsm.ActiveStateName);
    }
}

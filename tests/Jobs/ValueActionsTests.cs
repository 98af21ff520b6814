/*
 * Tests PlayMaker actions that scale, convert, mask and blend values, and that move an object or
 * read its recorded velocity. Each test builds an FSM, usually through AddActionFsm, and sets
 * action fields as named FSM variables or literal values. It then steps frames so the first state
 * enters, and reads the stored results. SetState is used without stepping to re-enter a state or
 * leave it, which exposes the on-enter and on-exit writes.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Clock.Actions;
using Xunit;

namespace Clock.Tests.Jobs
{
    public class ValueActionsTests : SceneTest
    {
        [Fact]
        public void Vector2MultiplyXYStoresTheScaledVector()
        {
            var go = new GameObject("Holder");
            var action = AddActionFsm<Vector2MultiplyXY>(go, out PlayMakerFSM fsm);
            // UseVariable with Name "v" makes the action work on the FSM variable, so the result
            // is read back through the field that resolves to it.
            fsm.FsmVariables.Add(new FsmVector2("v") { Value = new Vector2(2, 3) });
            action.vector2Variable = new FsmVector2 { UseVariable = true, Name = "v" };
            action.multiplyX = 0.5f;
            action.multiplyY = -1f;
            Step();
            Assert.Equal(new Vector2(1, -3), action.vector2Variable.Value);
            var perSecond = AddActionFsm<Vector2MultiplyXY>(new GameObject("Other"), out fsm);
            perSecond.vector2Variable = new Vector2(8, 8);
            perSecond.multiplyX = 0.5f;
            perSecond.multiplyY = 1f;
            // With every-frame and per-second both on, x is expected to fall from 8 to about 4
            // over 50 frames of 0.02 s. The 0.5 factor is therefore reached across one second
            // rather than applied each frame.
            perSecond.isEveryFrame = perSecond.isPerSecond = true;
            Step(50);   // one second
            Assert.InRange(perSecond.vector2Variable.Value.x, 3.9f, 4.1f);
        }

        [Fact]
        public void ConversionsStoreOnEnterEveryFrameAndOnExit()
        {
            var go = new GameObject("Holder");
            var to3 = AddActionFsm<ConvertVector2ToVector3>(go, out PlayMakerFSM fsm);
            // Both conversions sit in one state. The Other state gives the FSM somewhere to go, so
            // the exit write can be seen.
            var to2 = fsm.Fsm.GetState("State").AddAction<ConvertVector3ToVector2>();
            fsm.AddState("Other");
            to3.vector2 = new Vector2(2, 5);
            // The 9, 9, 9 start shows that z is overwritten with 0, not kept.
            to3.storeVector3 = new FsmVector3 { Value = new Vector3(9, 9, 9) };
            to2.vector3 = new Vector3(2, 5, 7);
            Step();
            Assert.Equal(new Vector3(2, 5, 0), to3.storeVector3.Value);
            Assert.Equal(new Vector2(2, 5), to2.storeVector2.Value);
            to3.isEveryFrame = to2.isEveryFrame = true;
            // Re-entering State after turning on every-frame; the inputs changed afterwards are
            // picked up by the next step's update.
            fsm.SetState("State");
            to3.vector2.Value = new Vector2(4, 4);
            to2.vector3.Value = new Vector3(4, 4, 4);
            Step();
            Assert.Equal(new Vector3(4, 4, 0), to3.storeVector3.Value);
            Assert.Equal(new Vector2(4, 4), to2.storeVector2.Value);
            to3.vector2.Value = new Vector2(1, 1);
            to2.vector3.Value = new Vector3(3, 4, 5);
            // No step here: leaving the state is what stores the latest inputs, so the conversions
            // also run on exit.
            fsm.SetState("Other");
            Assert.Equal(new Vector3(1, 1, 0), to3.storeVector3.Value);
            Assert.Equal(new Vector2(3, 4), to2.storeVector2.Value);
        }

        [Fact]
        public void BitmasksWriteOneBitOrAll()
        {
            var mask = new FsmInt("mask") { Value = 0b0101 };
            var fsm = new GameObject("Holder").AddComponent<PlayMakerFSM>();
            FsmState bits = fsm.AddState("Bits");
            var set = bits.AddAction<WriteBitmask>();
            set.bit = 33;   // past 31: bit 1
            var clear = bits.AddAction<WriteBitmask>();
            clear.value = false;
            var sign = bits.AddAction<WriteBitmask>();
            sign.bit = -1;
            set.value = sign.value = true;
            set.bitmask = clear.bitmask = sign.bitmask = mask;
            var all = fsm.AddState("All").AddAction<WriteBitmaskAll>();
            all.value = true;
            var none = fsm.AddState("None").AddAction<WriteBitmaskAll>();
            all.bitmask = none.bitmask = mask;
            Step();
            // Actions run in the order added. Starting from 0101 (5), set turns on bit 1 to give
            // 0111 (7), and clear with its default bit 0 gives 0110 (6). Bit -1 then lands on bit
            // 31, giving 0x80000006.
            Assert.Equal(unchecked((int)0x80000006), mask.Value);
            // Entering All, then None, writes every bit at once with no step needed.
            fsm.SetState("All");
            Assert.Equal(-1, mask.Value);
            fsm.SetState("None");
            Assert.Equal(0, mask.Value);
        }

        [Fact]
        public void ColorLerpToHalvesTheGapEachFrame()
        {
            var lerp = AddActionFsm<ColorLerpTo>(new GameObject("Holder"), out PlayMakerFSM fsm);
            lerp.colorVariable = new FsmColor { Value = Color.black };
            lerp.lerpTo = Color.white;
            lerp.isEveryFrame = true;
            Step();
            // 0.75 is two halvings of the gap (0 → 0.5 → 0.75), so one step both enters the state
            // and runs one frame. Alpha, 1 in both colours, stays 1.
            Assert.Equal(0.75f, lerp.colorVariable.Value.r);
            Assert.Equal(1f, lerp.colorVariable.Value.a);
        }

        [Fact]
        public void ApplyPlayerVelocityMovesInLocalSpaceEveryUpdate()
        {
            var go = new GameObject("Player");
            // A 90° turn about z maps local +x to world +y, so velocity (2, 0) moves the object
            // up.
            go.transform.rotation = Quaternion.Euler(0, 0, 90);
            var apply = AddActionFsm<ApplyPlayerVelocity>(go, out PlayMakerFSM fsm);
            apply.velocity = new Vector2(2, 0);
            apply.isEveryFrame = false;
            // Even with isEveryFrame false, both 0.5 s frames move it: 2 units/s × 0.5 s × 2
            // frames = 2 along world y.
            Step(2, 0.5f);
            Assert.Equal(0f, go.transform.position.x, 4);
            Assert.Equal(2f, go.transform.position.y, 4);
        }

        [Fact]
        public void GetRecordedVelocityReadsTheLastTrackEntry()
        {
            var go = new GameObject("Box");
            var get = AddActionFsm<GetRecordedVelocity>(go, out PlayMakerFSM fsm);
            get.storeAngularVelocity.Value = 5;
            Step();
            Assert.Equal(5f, get.storeAngularVelocity.Value);   // no track: kept
            // FindOrAddTrack creates the track the first step lacked; of its two entries, only the
            // newest is expected to be read.
            var track = TrackManager.FindOrAddTrack(go);
            track.Add(new TrackManager.TrackInfo { velocity = new Vector2(1, 0), angularVelocity = 10 });
            track.Add(new TrackManager.TrackInfo { velocity = new Vector2(0, -3), angularVelocity = 20 });
            // Re-entering State reruns the read on enter without a step.
            fsm.SetState("State");
            Assert.Equal(new Vector2(0, -3), get.storeVelocity.Value);
            Assert.Equal(20f, get.storeAngularVelocity.Value);
        }
    }
}

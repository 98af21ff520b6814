/*
 * Tests position recording on CharacterController2DNew and its replay by
 * NewController2dRewindMove. Positions are recorded between StartRecording and StopRecording.
 * Entering the Rewind state puts the player at the last recorded point and then steps back one
 * point per frame. When it reaches the start point, it fires DONE. The second test checks that a
 * zero time scale neither records nor advances the rewind. It also checks that calling
 * StartRecording again discards the previous record.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Clock.Actions;
using Xunit;

namespace Clock.Tests.Jobs
{
    public class RewindTests : SceneTest
    {
        // A free player box and an FSM idling until "Rewind" is set, which goes to "Done" on DONE.
        static CharacterController2DNew Player(out PlayMakerFSM fsm)
        {
            var go = new GameObject("Player");
            var c = go.AddComponent<CharacterController2DNew>();
            fsm = go.AddComponent<PlayMakerFSM>();
            fsm.AddState("Idle");
            var rewind = fsm.AddState("Rewind").AddAction<NewController2dRewindMove>();
            rewind.finishEvent = new FsmEvent("DONE");
            fsm.Fsm.GetState("Rewind").AddTransition("DONE", "Done");
            fsm.AddState("Done");
            // One Step starts the FSM in Idle before any test changes its state.
            Step();
            return c;
        }

        [Fact]
        public void RecordedPositionsAreWalkedBackOnePerFrameThenFinish()
        {
            var c = Player(out PlayMakerFSM fsm);
            c.StartRecording(Vector3.zero);
            for (int i = 0; i < 3; i++)
            {
                c.Move(new Vector2(1, 0));
                Step();
            }
            c.StopRecording();
            // This move comes after StopRecording. Rewinding starts from (3, 0, 0), so the upward
            // move is ignored.
            c.Move(new Vector2(0, 5));
            Step();
            fsm.SetState("Rewind");
            Assert.Equal(new Vector3(3, 0, 0), c.transform.position);
            foreach (float x in new float[] { 2, 1 })
            {
                Step();
                Assert.Equal(new Vector3(x, 0, 0), c.transform.position);
                Assert.Equal("Rewind", fsm.ActiveStateName);
            }
            // The final step lands on the start point given to StartRecording, and DONE moves the
            // FSM to "Done".
            Step();
            Assert.Equal(Vector3.zero, c.transform.position);
            Assert.Equal("Done", fsm.ActiveStateName);
        }

        [Fact]
        public void PauseHoldsRecordingAndRewindAndRestartDropsTheOldRecord()
        {
            var c = Player(out PlayMakerFSM fsm);
            fsm.SetState("Rewind");
            // With nothing recorded, Rewind finishes as soon as it is entered.
            Assert.Equal("Done", fsm.ActiveStateName);
            c.StartRecording(Vector3.zero);
            c.Move(new Vector2(1, 0));
            Step();
            // With timeScale 0, the second move is not recorded. The three paused steps leave the
            // rewind at (1, 0, 0) and in the "Rewind" state.
            Time.timeScale = 0;
            c.Move(new Vector2(1, 0));
            Step();
            fsm.SetState("Rewind");
            Step(3);
            Assert.Equal("Rewind", fsm.ActiveStateName);
            Assert.Equal(new Vector3(1, 0, 0), c.transform.position);
            c.StopRecording();
            Time.timeScale = 1;
            c.transform.position = new Vector3(4, 0, 0);
            // The recorded path overrides the manual move to x = 4, and the rewind resumes at (1,
            // 0, 0) once time runs again.
            Step();
            Assert.Equal(new Vector3(1, 0, 0), c.transform.position);
            Step();
            Assert.Equal(Vector3.zero, c.transform.position);
            Assert.Equal("Done", fsm.ActiveStateName);
            c.StartRecording(new Vector3(7, 7, 0));
            c.Move(new Vector2(1, 0));
            Step();
            // Restarting at (-2, 0, 0) discards the (7, 7) record, so the rewind snaps to -2 and
            // finishes at once.
            c.StartRecording(new Vector3(-2, 0, 0));
            c.StopRecording();
            fsm.SetState("Rewind");
            Assert.Equal(new Vector3(-2, 0, 0), c.transform.position);
            Assert.Equal("Done", fsm.ActiveStateName);
        }
    }
}

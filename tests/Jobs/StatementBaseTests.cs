/*
 * Checks a state machine component that calls methods named by a StateBegin_, State_ and StateEnd_
 * pattern for its current state. A test subclass logs every call, and the tests step frames and
 * read the log to confirm handler order, the current state name and how many updates each update
 * mode produces.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Clock.Tests.Jobs
{
    public class StatementBaseTests : SceneTest
    {
        /// <summary>
        /// Shut has no StateEnd_ handler, so leaving Shut logs nothing; the begin and end handlers
        /// get the neighbouring state's name.
        /// </summary>
        class Door : StatementBase
        {
            public List<string> log = new List<string>();
            void StateBegin_Open(string previous) { log.Add("begin Open from " + previous); }
            void State_Open() { log.Add("Open"); }
            void StateEnd_Open(string next) { log.Add("end Open to " + next); }
            void StateBegin_Shut(string previous) { log.Add("begin Shut from " + previous); }
            void State_Shut() { log.Add("Shut"); }
        }

        [Fact]
        public void GotoStateEndsTheOldStateAndRunsTheNewOne()
        {
            var door = new GameObject("Door").AddComponent<Door>();
            door.GotoState("Open");
            Step(2);
            door.GotoState("Shut");
            Step();
            Assert.Equal("Shut", door.currentState);
            // Three Open entries over two steps show that the state method runs once on the
            // GotoState call and once per step. The first begin handler receives an empty previous
            // name.
            Assert.Equal(new[] { "begin Open from ", "Open", "Open", "Open",
                "end Open to Shut", "begin Shut from Open", "Shut", "Shut" }, door.log);
        }

        /// <summary>
        /// Runs Shut for four 0.05 s frames (0.2 s) and counts the Shut calls. One of these calls
        /// comes from GotoState itself.
        /// </summary>
        static int UpdatesIn(StateUpdateMode mode)
        {
            var door = new GameObject("Door").AddComponent<Door>();
            door.stateUpdateMode = mode;
            door.stateUpdatePeriod = 0.1f;
            door.GotoState("Shut");
            Step(4, 0.05f);
            return door.log.FindAll(s => s == "Shut").Count;
        }

        [Fact]
        public void StateMethodRunsInEachUpdateMode()
        {
            // Both per-frame modes give 1 call from GotoState plus 4 calls from the frames.
            Assert.Equal(5, UpdatesIn(StateUpdateMode.Update));
            Assert.Equal(5, UpdatesIn(StateUpdateMode.EndOfFrameUpdate));
            Assert.Equal(11, UpdatesIn(StateUpdateMode.FixedUpdate));   // 0.02 s fixed steps
            Assert.Equal(2, UpdatesIn(StateUpdateMode.CustomUpdate));   // every 0.1 s: at 0 and 0.1
        }
    }
}

/*
 * Tests the Save and Load actions, which write and read SaveData.sav under a temporary persistent
 * data path, and the DataContainer variable holder. The tests mark objects with KeyObject, run
 * Save, change the state, run Load and check what comes back. Checked state covers transforms,
 * animator state and speed, FSM states and variables, and CounterObject phases and waypoints. It
 * also covers component enabled and active flags, RecoverCenter bounds, the "Time Recover" global
 * and animator event ranges. Other tests cover the cases of no save file, keep-activation objects
 * and an inactive RecoverCenter.
 */
using System;
using System.IO;
using UnityEngine;
using HutongGames.PlayMaker;
using Clock.Actions;
using Xunit;

namespace Clock.Tests.Jobs
{
    public class SaveLoadTests : SceneTest, IDisposable
    {
        /// <summary>
        /// The GUID gives each test instance its own directory, so no two tests share a save file.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "p7save-" + Guid.NewGuid().ToString("N"));

        public SaveLoadTests() { EngineLoop.SetPersistentDataPath(dir); }

        void IDisposable.Dispose()
        {
            // Global FSM variables outlive a single test, so "Time Recover" is set back to 0
            // before the directory is removed.
            FsmVariables.GlobalVariables.FindFsmInt("Time Recover").Value = 0;
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            // This calls the inherited Dispose, which runs SceneTest's own teardown after the save
            // files are removed.
            Dispose();
        }

        // Runs the action in a new FSM at once (a zero-length frame) and tells whether it finished.
        static bool Run<T>() where T : FsmStateAction, new()
        {
            // AddActionFsm puts the action in a state named "State". A FINISHED transition to
            // "Done" turns finishing into a visible state change.
            AddActionFsm<T>(new GameObject(typeof(T).Name), out PlayMakerFSM fsm);
            fsm.AddState("Done");
            fsm.Fsm.GetState("State").AddTransition("FINISHED", "Done");
            // A single zero-length frame shows that Save or Load completes without waiting on game
            // time.
            Step(1, 0f);
            return fsm.ActiveStateName == "Done";
        }

        [Fact]
        public void SaveFileThenChangesAreLoadedBack()
        {
            EngineLoop.LoadLevel("Town");
            var level = new GameObject("Level");
            // The level root is at x = 10, so the door's local (1, 2, 0) appears as world (11, 2,
            // 0) after Load.
            level.transform.position = new Vector3(10, 0, 0);
            var door = Child(level, "Door");
            var counterFsm = door.AddComponent<PlayMakerFSM>();
            counterFsm.FsmName = "Counter";
            counterFsm.AddState("Idle");
            var motion = counterFsm.AddState("Walk").AddAction<NPCAnimMotion>();
            motion.stateName = "Open";
            var fsm = door.AddComponent<PlayMakerFSM>();
            fsm.FsmName = "Door";
            var flag = new FsmBool("locked");
            var count = new FsmInt("count");
            var heat = new FsmFloat("heat");
            var note = new FsmString("note");
            foreach (NamedVariable v in new NamedVariable[] { flag, count, heat, note }) fsm.FsmVariables.Add(v);
            fsm.AddState("Shut");
            fsm.AddState("Ajar");
            var counter = door.AddComponent<CounterObject>();
            // This matches the FSM named "Counter", whose "Walk" state is the one each phase
            // lists.
            counter.fsmName = "Counter";
            counter.defaultPhaseIndex = 0;
            counter.prestoreData = new[] {
                new CounterPhase { name = "A", stateNames = new[] { "Walk" }, statePeriods = new[] { 1f } },
                new CounterPhase { name = "B", stateNames = new[] { "Walk" }, statePeriods = new[] { 1f } } };
            door.AddComponent<KeyObject>();
            var audio = door.AddComponent<AudioSource>();
            var animator = door.AddComponent<Animator>();
            animator.AddState("Closed", new AnimationClip("Closed", 1f));
            animator.AddState("Open", new AnimationClip("Open", 1f));
            var proxy = door.AddComponent<PlayMakerAnimatorEventProxy>();
            var lamp = Child(level, "Lamp");
            lamp.AddComponent<KeyObject>();
            var center = new GameObject("Center").AddComponent<RecoverCenter>();
            Step();

            door.transform.localPosition = new Vector3(1, 2, 0);
            door.transform.localEulerAngles = new Vector3(0, 0, 30);
            door.transform.localScale = new Vector3(2, 2, 1);
            animator.speed = 0.5f;
            animator.Play("Open");
            // Three 0.2-second steps at half speed move the "Open" clip away from its start, so
            // the normalized time is a distinctive value to compare after Load.
            Step(3, 0.2f);
            float openTime = animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
            fsm.SetState("Ajar");
            flag.Value = true; count.Value = 3; heat.Value = 1.5f; note.Value = "saved";
            // Phase A gets 0.4. Then B is pushed on top and gets 0.7, and Load is expected to
            // restore both in order.
            counter.topPhase.percent = 0.4f;
            counter.AddPhase("B");
            counter.topPhase.percent = 0.7f;
            counter.isPlayLocked = true;
            counter.FindWayPointIndex("Walk");
            counter.SetWayPointIndex("Walk", 2);
            audio.enabled = false;
            lamp.SetActive(false);
            center.leftX = -5; center.rightX = 7;
            FsmVariables.GlobalVariables.FindFsmInt("Time Recover").Value = 1;
            proxy.AddRangeChecking("Begin", "End");
            // The "Begin" animation event opens the Begin–End range checked below.
            door.SendMessage("AnimEventFunc", "Begin");
            Assert.True(proxy.IsInRange("Begin", "End"));

            Assert.True(Run<Save>());
            Assert.True(File.Exists(Path.Combine(dir, "SaveData.sav")));

            // Every saved value is changed here, so each assertion after Load shows a restored
            // value rather than a leftover one.
            door.transform.localPosition = Vector3.zero;
            door.transform.localEulerAngles = Vector3.zero;
            door.transform.localScale = Vector3.one;
            animator.speed = 2;
            animator.Play("Closed");
            fsm.SetState("Shut");
            flag.Value = false; count.Value = 0; heat.Value = 0; note.Value = "";
            counter.RemovePhase();
            counter.phases[0].percent = 0.9f;
            counter.isPlayLocked = false;
            counter.SetWayPointIndex("Walk", 0);
            audio.enabled = true;
            lamp.SetActive(true);
            center.leftX = -1; center.rightX = 1;
            FsmVariables.GlobalVariables.FindFsmInt("Time Recover").Value = 0;
            // The range is closed with "End" before Load.
            door.SendMessage("AnimEventFunc", "End");

            Assert.True(Run<Load>());
            Assert.Equal(new Vector3(11, 2, 0), door.transform.position);
            Assert.Equal(30f, door.transform.localEulerAngles.z, 3);
            Assert.Equal(new Vector3(2, 2, 1), door.transform.localScale);
            Assert.Equal(0.5f, animator.speed);
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Open"));
            Assert.Equal(openTime, animator.GetCurrentAnimatorStateInfo(0).normalizedTime, 3);
            Assert.Equal("Ajar", fsm.ActiveStateName);
            Assert.Equal((true, 3, 1.5f, "saved"), (flag.Value, count.Value, heat.Value, note.Value));
            Assert.Equal(new[] { "A", "B" }, counter.phases.ConvertAll(p => p.name));
            Assert.Equal(new[] { 0.4f, 0.7f }, counter.phases.ConvertAll(p => p.percent));
            Assert.True(counter.isPlayLocked);
            Assert.Equal(2, counter.FindWayPointIndex("Walk"));
            Assert.False(audio.enabled);
            Assert.False(lamp.activeSelf);
            Assert.Equal((-5f, 7f), (center.leftX, center.rightX));
            Assert.Equal(1, FsmVariables.GlobalVariables.FindFsmInt("Time Recover").Value);
            // The saved proxy reports out of range after Load. A proxy added afterwards, on the
            // object Child returns for "Door", reports in range as soon as its check is
            // registered.
            Assert.False(proxy.IsInRange("Begin", "End"));
            var later = Child(level, "Door").AddComponent<PlayMakerAnimatorEventProxy>();
            later.AddRangeChecking("Begin", "End");
            Assert.True(later.IsInRange("Begin", "End"));
        }

        [Fact]
        public void LoadedNpcGoesOnAlongItsSavedWayPointSegment()
        {
            EngineLoop.LoadLevel("Path");
            var co = Npc.Make(Npc.Phase("P", new[] { "Path" }, new[] { 1f }));
            co.gameObject.AddComponent<KeyObject>();
            var fsm = co.GetComponent<PlayMakerFSM>();
            var walk = Npc.Motion(fsm, "Path", "Run");
            walk.mode = NPCAnimMotion.MotionMode.GivenWayPoints;
            walk.wayPoints = new FsmGameObject[4];
            for (int i = 0; i < 4; i++)
            {
                walk.wayPoints[i] = new GameObject("W" + i);
                // Integer division places the waypoints at (0,0), (1,0), (1,1) and (2,1). Segment
                // 2 runs from (1,1) to (2,1) along y = 1.
                walk.wayPoints[i].Value.transform.position = new Vector3((i + 1) / 2, i / 2, 0);
            }
            fsm.AddState("Idle");
            string key = walk.GetWayName();
            Step();
            // The loop is capped at 200 frames so that a stalled walk fails the test instead of
            // hanging it. Five more steps then put the NPC partway along segment 2.
            for (int i = 0; i < 200 && co.FindWayPointIndex(key) < 2; i++) Step();
            Step(5);
            Vector3 saved = co.transform.position;
            Assert.True(Run<Save>());

            fsm.SetState("Idle");
            co.transform.position = Vector3.zero;
            // The state, position and waypoint index are all reset, so Load must restore each of
            // them.
            co.SetWayPointIndex(key, 0);
            Assert.True(Run<Load>());
            Assert.Equal("Path", fsm.ActiveStateName);
            Step(5);
            Assert.Equal(2, co.FindWayPointIndex(key));
            Assert.Equal(1f, co.transform.position.y, 4);
            // The NPC keeps walking from the loaded position along the same segment: y stays 1,
            // and x grows past the saved value.
            Assert.True(co.transform.position.x > saved.x);
        }

        [Fact]
        public void KeepActivationAndInactiveRecoverCenter()
        {
            EngineLoop.LoadLevel("Keep");
            var gate = new GameObject("Gate");
            gate.AddComponent<KeyObject>().isKeepActivation = true;
            gate.transform.position = Vector3.one;
            var center = new GameObject("Center").AddComponent<RecoverCenter>();
            Step();
            center.gameObject.SetActive(false);
            Assert.True(Run<Save>());
            // Save writes nothing for a RecoverCenter that is inactive. The key is the level name
            // followed by ":LeftX".
            Assert.Null(GameInfo.currentData.GetExtraData("Keep:LeftX"));

            gate.SetActive(false);
            gate.transform.position = Vector3.zero;
            Assert.True(Run<Load>());
            // With isKeepActivation set, Load leaves the current active flag alone but still
            // restores the position.
            Assert.False(gate.activeSelf);
            Assert.Equal(Vector3.one, gate.transform.position);

            center.gameObject.SetActive(true);
            Assert.True(Run<Save>());
            center.leftX = 3;
            center.gameObject.SetActive(false);
            Assert.True(Run<Load>());
            // Load does not apply saved values to an inactive RecoverCenter, so the changed leftX
            // of 3 stays.
            Assert.Equal(3f, center.leftX);
        }

        [Fact]
        public void LoadWithNoSaveFileKeepsTheData()
        {
            EngineLoop.LoadLevel("Unsaved");
            GameData data = GameInfo.currentData;
            // The unique name keeps this object from matching any earlier saved entry.
            var box = new GameObject("NeverSaved-" + Guid.NewGuid().ToString("N"));
            box.AddComponent<KeyObject>();
            var center = new GameObject("Center").AddComponent<RecoverCenter>();
            Step();
            box.transform.position = new Vector3(4, 5, 0);
            center.leftX = -9;
            // With no save file, Load still finishes. It keeps the same GameData instance,
            // restores nothing and creates no directory.
            Assert.True(Run<Load>());
            Assert.Same(data, GameInfo.currentData);
            Assert.Equal(new Vector3(4, 5, 0), box.transform.position);
            Assert.True(box.activeSelf);
            Assert.Equal(-9f, center.leftX);
            Assert.False(Directory.Exists(dir));
        }

        [Fact]
        public void DataContainerCarriesFsmVariablesAcrossLevelLoad()
        {
            var fsm = new GameObject("A").AddComponent<PlayMakerFSM>();
            fsm.FsmVariables.Add(new FsmInt("coins") { Value = 4 });
            var box = new DataContainer(fsm.FsmVariables);
            EngineLoop.LoadLevel("Next");
            var next = new GameObject("B").AddComponent<PlayMakerFSM>();
            next.Fsm.Variables = box.GetVariables();
            Assert.Equal(4, next.FsmVariables.FindFsmInt("coins").Value);
            box.intData[0].Value = 6;
            // The change made through the container shows in the new FSM, so GetVariables hands
            // out the same FsmInt rather than a copy.
            Assert.Equal(6, next.FsmVariables.FindFsmInt("coins").Value);
        }
    }
}

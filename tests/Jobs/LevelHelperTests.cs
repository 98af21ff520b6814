using System.IO;
using UnityEngine;
using HutongGames.PlayMaker;
using Clock.Actions;
using Xunit;

namespace Clock.Tests.Jobs
{
    public class LevelHelperTests : SceneTest
    {
        // State "Wait" with the action; its event END leads to "Done".
        static T Wait<T>(GameObject go, out PlayMakerFSM fsm) where T : FsmStateAction, new()
        {
            var action = AddActionFsm<T>(go, out fsm, "Wait");
            fsm.Fsm.GetState("Wait").AddTransition("END", "Done");
            fsm.AddState("Done").AddTransition("END", "Again");
            fsm.AddState("Again");
            return action;
        }

        [Fact]
        public void LevelLoadedEventFiresAfterALoadWhileItsStateIsActive()
        {
            var go = new GameObject("Keeper");
            Object.DontDestroyOnLoad(go);
            Wait<LevelLoadedEvent>(go, out PlayMakerFSM fsm).sendEvent = new FsmEvent("END");
            Step(2);
            Assert.Equal("Wait", fsm.ActiveStateName);
            EngineLoop.LoadLevel("Level2", 2);
            Assert.Equal("Done", fsm.ActiveStateName);
            EngineLoop.LoadLevel("Level3", 3);   // the state left: no longer subscribed
            Assert.Equal("Done", fsm.ActiveStateName);
        }

        static PlayMakerFSM CutSceneCheck(out IsCutSceneLevel check)
        {
            check = Wait<IsCutSceneLevel>(new GameObject("Check"), out PlayMakerFSM fsm);
            check.isInCutScene = new FsmEvent("END");
            Step();
            return fsm;
        }

        [Fact]
        public void CutSceneLevelsAreKnownByName()
        {
            var name = AddActionFsm<ConfigGetFirstLevelName>(new GameObject("Config"), out PlayMakerFSM fsm);
            Step();
            EngineLoop.LoadLevel(name.storeLevelName.Value, 1);
            Assert.Equal("Done", CutSceneCheck(out IsCutSceneLevel check).ActiveStateName);
            Assert.True(check.storeResult.Value);
            EngineLoop.LoadLevel("Scene#2_Villige_Forest");
            Assert.Equal("Wait", CutSceneCheck(out check).ActiveStateName);
            Assert.False(check.storeResult.Value);
        }

        [Fact]
        public void PlayersAreFoundByTagAndName()
        {
            var father = new GameObject("Father_01") { tag = "Player" };
            var daughter = new GameObject("Little Daughter") { tag = "Player" };
            new GameObject("Father Statue");
            var get = AddActionFsm<GetPlayer>(new GameObject("Finder"), out PlayMakerFSM fsm);
            Step();
            Assert.Same(father, get.father.Value);
            Assert.Same(daughter, get.daughter.Value);

            daughter.tag = "Untagged";
            get.daughter.Value = father;
            fsm.SetState("State");
            Assert.Same(father, get.daughter.Value);   // no match keeps the old value
        }

        [Fact]
        public void SmallSceneActionsStoreTheirAnswers()
        {
            EngineLoop.SetEditor(true);
            Step(1, 0.5f);
            var parent = new GameObject("Parent");
            var child = new GameObject("Child");
            child.transform.SetParent(parent.transform, false);
            parent.SetActive(false);
            var go = new GameObject("Holder");
            var editor = AddActionFsm<IsUsingEditor>(go, out PlayMakerFSM fsm);
            FsmState state = fsm.Fsm.GetState("State");
            var self = state.AddAction<GetThisGameObject>();
            var active = state.AddAction<IsGameObjectActive>();
            active.gameObject = child;
            var inactive = state.AddAction<IsGameObjectActive>();
            inactive.gameObject = parent;
            var none = state.AddAction<IsGameObjectActive>();
            none.storeActive.Value = true;
            state.AddAction<DebugUnityTime>().tag = "Tagged";
            var log = new StringWriter();
            TextWriter console = System.Console.Out;
            System.Console.SetOut(log);
            Step(1, 0.5f);
            System.Console.SetOut(console);
            Assert.True(editor.storeValue.Value);
            Assert.Same(go, self.storeThis.Value);
            Assert.True(active.storeActive.Value);
            Assert.False(inactive.storeActive.Value);
            Assert.True(none.storeActive.Value);
            Assert.Contains("Tagged", log.ToString());
            Assert.Contains("UnityTime: 0.5", log.ToString());
        }

        [Fact]
        public void WaitUntilNextFrameSendsOnTheSecondUpdate()
        {
            var wait = Wait<WaitUntilNextFrame>(new GameObject("Waiter"), out PlayMakerFSM fsm);
            wait.sendEvent = new FsmEvent("END");
            Step();
            Assert.Equal("Wait", fsm.ActiveStateName);
            Step();
            Assert.Equal("Done", fsm.ActiveStateName);
            fsm.SetState("Wait");
            Step();
            Assert.Equal("Wait", fsm.ActiveStateName);
        }

        [Fact]
        public void SceneSettingsGiveTheDepthStep()
        {
            Assert.Null(SceneManager.instance);
            var manager = new GameObject("Manager").AddComponent<SceneManager>();
            Assert.Same(manager, SceneManager.instance);
            var settingsObject = new GameObject("Settings");
            Assert.Equal(0.1f, SceneSettings.DepthStep);
            settingsObject.GetComponent<SceneSettings>().depthStep = 0.25f;
            Assert.Equal(0.25f, SceneSettings.DepthStep);
            Object.DestroyImmediate(settingsObject);
            Assert.Equal(0.1f, SceneSettings.DepthStep);
            Assert.NotNull(GameObject.Find("Settings").GetComponent<SceneSettings>());
        }

        [Fact]
        public void HelperFindsFsmValuesActionsAndObjectsAndComputes()
        {
            var go = new GameObject("Npc");
            var fsm = go.AddComponent<PlayMakerFSM>();
            fsm.FsmName = "Brain";
            fsm.FsmVariables.Add(new FsmBool("open") { Value = true });
            var first = FsmState.NewAction<WaitUntilNextFrame>();
            var named = FsmState.NewAction<WaitUntilNextFrame>();
            named.Name = "Second";
            fsm.AddState("Idle", first, named);
            fsm.AddState("Idle", FsmState.NewAction<WaitUntilNextFrame>());
            Assert.True(Helper.FindFsmBool(go, "open", false, "Brain"));
            Assert.False(Helper.FindFsmBool(go, "open", false, "Other"));
            Assert.True(Helper.FindFsmBool(go, "shut", true));
            Assert.Equal(FsmVariables.GlobalVariables.FindFsmInt("Time Recover").Value, Helper.FindGlobalFsmInt("Time Recover", -5));
            Assert.Equal(-5, Helper.FindGlobalFsmInt("Missing", -5));
            Assert.Same(first, go.FindActionInState<WaitUntilNextFrame>("Brain", "Idle"));
            Assert.Same(named, go.FindActionInState<WaitUntilNextFrame>("Brain", "Idle", "Second"));
            Assert.Null(go.FindActionInState<WaitUntilNextFrame>("Brain", "Idle", "Third"));
            Assert.Null(go.FindActionInState<WaitUntilNextFrame>("Brain", "Walk"));
            var rock = new GameObject("Rock").AddComponent<SceneObject>();
            rock.gameObject.SetActive(false);
            Assert.Empty(Helper.FindObjectsOfType<SceneObject>());
            Assert.Same(rock, Assert.Single(Helper.FindObjectsOfType<SceneObject>(true)));
            var curve = new Vector3[] { Vector3.zero, new Vector3(2, 0, 0), new Vector3(2, 2, 0) };
            Assert.Equal(new Vector3(1.5f, 0.5f, 0), Helper.GetBezierPoint(curve, 0.5f));
            Assert.Equal(curve[2], Helper.GetBezierPoint(curve, 3));
            Assert.Equal("Hi there", Helper.RichTextGetContent("<b>Hi</b> there<i"));
            Assert.False(Helper.isGamePaused);
            Time.timeScale = 0;
            Assert.True(Helper.isGamePaused);
            EngineLoop.SetEditor(true);
            Assert.False(Helper.isInEditMode);   // the editor is playing
        }
    }
}

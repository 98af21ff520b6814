using UnityEngine;
using HutongGames.PlayMaker;
using Clock.Actions;
using Xunit;

namespace Clock.Tests.Jobs
{
    public class GrayWorldTests : SceneTest
    {
        static SceneObject Obj(string name, GameObject parent = null, int layer = 0)
        {
            var go = new GameObject(name);
            go.layer = layer;
            if (parent != null) go.transform.SetParent(parent.transform);
            go.AddComponent<SpriteRenderer>();
            return go.AddComponent<SceneObject>();
        }

        static MaterialPropertyBlock Block(Component c)
        {
            var b = new MaterialPropertyBlock();
            c.GetComponent<Renderer>().GetPropertyBlock(b);
            return b;
        }

        static FsmInt TimeRecover { get { return FsmVariables.GlobalVariables.FindFsmInt("Time Recover"); } }

        [Fact]
        public void TimeObjectStartsGrayAndTheActionFadesItToTheRendererAtItsSpeed()
        {
            var go = new GameObject("Tree");
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<TimeObject>();
            var so = go.GetComponent<SceneObject>();
            var child = Obj("Leaf", go);
            Step();
            Assert.Equal(1f, so.grayIntensity);
            Assert.Equal(1f, child.grayIntensity);
            Assert.Equal(1f, Block(so).GetFloat("_GrayIntensity"));
            var curve = (Texture2D)Block(so).GetTexture("_CurveTex");
            Assert.Equal(0.2f, curve.GetPixel(51, 0).r, 2);

            var action = AddActionFsm<ChangeSceneObjectGrayIntensity>(new GameObject("Fsm"), out PlayMakerFSM fsm);
            action.gameObject = go;
            action.grayIntensity = 0f;
            action.speed = 2f;
            Step(1, 0.1f);
            Assert.Equal(0.8f, so.grayIntensity, 4);
            Assert.Equal(0.8f, child.grayIntensity, 4);
            Assert.Equal(0.8f, Block(so).GetFloat("_GrayIntensity"), 4);
            Step(5, 0.1f);
            Assert.Equal(0f, so.grayIntensity);
            Assert.Equal(0f, Block(child).GetFloat("_GrayIntensity"));
            Object.Destroy(go);
            Step();
            Assert.True(curve == null);
        }

        [Fact]
        public void TimeRecoverGlobalMakesTimeObjectsStartInColour()
        {
            TimeRecover.Value = 1;
            try
            {
                var go = new GameObject("Tree");
                go.AddComponent<SpriteRenderer>();
                var so = go.AddComponent<TimeObject>().GetComponent<SceneObject>();
                so.grayIntensity = 0.7f;
                Step();
                Assert.Equal(0f, so.grayIntensity);
            }
            finally { TimeRecover.Value = 0; }
        }

        [Fact]
        public void TreatManagerSetsTimeRecoverOnlyInTheEditor()
        {
            try
            {
                foreach (bool editor in new[] { false, true })
                {
                    EngineLoop.SetEditor(editor);
                    var t = new GameObject("Treat");
                    t.SetActive(false);
                    t.AddComponent<TreatManager>().type = TreatManager.StartType.TimeRecovered;
                    t.SetActive(true);
                    Assert.Equal(editor ? 1 : 0, TimeRecover.Value);
                }
            }
            finally { TimeRecover.Value = 0; }
        }

        [Fact]
        public void SceneObjectPicksItsMaterialByAdvancedAndLight()
        {
            var mats = new[] { new Material(Shader.Find("a")), new Material(Shader.Find("b")), new Material(Shader.Find("c")), new Material(Shader.Find("d")) };
            var sos = new SceneObject[4];
            for (int i = 0; i < 4; i++)
            {
                sos[i] = Obj("O" + i);
                sos[i].defaultMaterial = mats[0];
                sos[i].diffuseMaterial = mats[1];
                sos[i].advancedDefaultMaterial = mats[2];
                sos[i].advancedDiffuseMaterial = mats[3];
                sos[i].useLight = i % 2 == 1;
                sos[i].useAdvanced = i >= 2;
            }
            Step();
            for (int i = 0; i < 4; i++)
                Assert.Same(mats[i], sos[i].GetComponent<Renderer>().sharedMaterial);
        }

        [Fact]
        public void ChangeGrayIntensityInstantlyNonRecursivelyAndOnCounterObjects()
        {
            var parent = Obj("Parent");
            var child = Obj("Child", parent.gameObject);
            var action = AddActionFsm<ChangeSceneObjectGrayIntensity>(new GameObject("Fsm"), out _);
            action.gameObject = parent.gameObject;
            action.grayIntensity = 0.3f;
            action.speed = 0f;
            action.isRecursively = false;
            Step();
            Assert.Equal(0.3f, parent.grayIntensity);
            Assert.Equal(0f, child.grayIntensity);

            var counter = Obj("Counter");
            var inner = Obj("Inner", counter.gameObject);
            var outer = Obj("Outer", counter.gameObject);
            var co = counter.gameObject.AddComponent<CounterObject>();
            co.outerList.Add(outer);
            var cAction = AddActionFsm<ChangeCounterObjectGrayIntensity>(new GameObject("Fsm2"), out _);
            cAction.gameObject = counter.gameObject;
            cAction.grayIntensity = 1f;
            cAction.speed = 5f;
            Step(1, 0.1f);
            Assert.Equal(0.5f, inner.grayIntensity, 4);
            Assert.Equal(0.5f, counter.grayIntensity, 4);
            Assert.Equal(0f, outer.grayIntensity);
        }

        [Fact]
        public void KeepActivateTargetGraysTheAreaTargetAndRestoresTheLastOne()
        {
            var action = AddActionFsm<KeepActivateTargetGrayIntensity>(new GameObject("Fsm"), out PlayMakerFSM fsm);
            var a = Obj("A");
            var b = Obj("B");
            a.InstantChangeGrayIntensityTo(1);
            b.InstantChangeGrayIntensityTo(1);
            var area = new GameObject("Area").AddComponent<ActivateArea>();
            area.target = a.gameObject;
            action.activateAreaGameObject = area.gameObject;
            action.grayIntensity = 0.5f;
            action.speed = 10f;
            action.isEnabled = true;
            fsm.AddState("Other");
            Step(1, 0.1f);
            Assert.Equal(0.5f, a.grayIntensity, 4);
            area.target = b.gameObject;
            Step(1, 0.1f);
            Assert.Equal(0.7f, a.grayIntensity, 4);
            Assert.Equal(0.5f, b.grayIntensity, 4);
            action.isEnabled.Value = false;
            Step(1, 0.1f);
            Assert.Equal(0.7f, b.grayIntensity, 4);
            action.isEnabled.Value = true;
            Step(1, 0.1f);
            fsm.SetState("Other");
            Step(1, 0.1f);
            Assert.Equal(0.7f, b.grayIntensity, 4);
        }

        [Fact]
        public void ChangeWorldColorfulClearsCamerasAndOnlyNpcAndInteractionLayers()
        {
            var cam = new GameObject("Cam").AddComponent<CameraEffect>();
            cam.grayscale = 1;
            var npc = Obj("Npc", null, 8);
            var item = Obj("Item", null, 9);
            var back = Obj("Back");
            foreach (var so in new[] { npc, item, back }) so.InstantChangeGrayIntensityTo(1);
            AddActionFsm<ChangeWorldColorful>(new GameObject("Fsm"), out _);
            Step();
            Assert.Equal(0f, cam.grayscale);
            Assert.Equal(0f, npc.grayIntensity);
            Assert.Equal(0f, item.grayIntensity);
            Assert.Equal(1f, back.grayIntensity);
        }

        [Fact]
        public void ColorBlinkSwingsGrayAndOffsetOnceExceptTheOuterList()
        {
            var root = Obj("Root");
            var outer = Obj("Outer", root.gameObject);
            var action = AddActionFsm<ColorBlink>(root.gameObject, out _);
            action.outerList = new FsmGameObject[] { outer.gameObject };
            action.time = 1f;
            Step(1, 0.25f);
            Step(1, 0.25f);
            var proxy = root.GetComponent<SceneObjectColorProxy>();
            Assert.Equal(0.5f, proxy.grayIntensity, 4);
            Assert.Equal(0.3f, proxy.rgbOffset, 4);
            Step(1, 0.25f);
            Assert.Equal(0.5f, root.grayIntensity, 4);
            Assert.Equal(0.3f, ((Texture2D)Block(root).GetTexture("_CurveTex")).GetPixel(0, 0).r, 3);
            Assert.Equal(0f, outer.grayIntensity);
            Step(3, 0.25f);
            Assert.Equal(1f, proxy.grayIntensity);
            Assert.Equal(0f, proxy.rgbOffset);
        }

        [Fact]
        public void ColorfulFadeInAndOutOnlyWaitThenSendTheirEvent()
        {
            var so = Obj("Obj");
            var fsm = so.gameObject.AddComponent<PlayMakerFSM>();
            var fadeIn = fsm.AddState("In").AddAction<ColorfulFadeIn>();
            fadeIn.fadeTime = 0.5f;
            fadeIn.finishedEvent = new FsmEvent("IN");
            fsm.Fsm.GetState("In").AddTransition("IN", "Out");
            var fadeOut = fsm.AddState("Out").AddAction<ColorfulFadeOut>();
            fadeOut.finishedEvent = new FsmEvent("OUT");
            fsm.Fsm.GetState("Out").AddTransition("OUT", "Done");
            fsm.AddState("Done");
            Step(2, 0.25f);
            Assert.Equal("In", fsm.ActiveStateName);
            Step(1, 0.25f);
            Assert.Equal("Out", fsm.ActiveStateName);
            Step(3, 0.25f);
            Assert.Equal("Done", fsm.ActiveStateName);
            Assert.Equal(0f, so.grayIntensity);
        }
    }
}

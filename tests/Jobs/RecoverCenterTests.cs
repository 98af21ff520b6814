/*
 * Tests RecoverCenter, which keeps a horizontal span around a moving centre and a smoothing ramp
 * outside it. It also tests how that span feeds GetTimeRecoverFactor, CameraEffect's grayscale
 * window, per-object SceneObject values and RecoverPoint. Build makes a main camera at z = -10
 * that sees only layer 8, a sprite on layer 8 and one on layer 0, a SceneObject without a
 * renderer, and a RecoverCenter of the chosen type. Expected camera and object values are world
 * distances converted to viewport space through Vx, so they do not depend on the camera's
 * projection settings.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Clock.Actions;
using Xunit;

namespace Clock.Tests.Jobs
{
    public class RecoverCenterTests : SceneTest
    {
        /// <summary>
        /// Set by Build and read by the assertions and by Vx.
        /// </summary>
        Camera cam;
        CameraEffect effect;
        SceneObject inMask, outOfMask;

        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts from a freshly loaded
        /// "RecoverTest" level.
        /// </summary>
        public RecoverCenterTests() { EngineLoop.LoadLevel("RecoverTest"); }

        RecoverCenter Build(RecoverCenter.Type type)
        {
            var camGo = new GameObject("Main Camera");
            camGo.tag = "MainCamera";
            camGo.transform.position = new Vector3(0, 0, -10);
            effect = camGo.AddComponent<CameraEffect>();
            effect.grayscaleColorType = CameraEffect.GrayscaleColorType.Separated;
            effect.isFirstRendering = true;
            cam = camGo.GetComponent<Camera>();
            // The mask 1 << 8 shows only layer 8. The tests expect grayscale flags on inMask but
            // not on outOfMask.
            cam.cullingMask = 1 << 8;
            inMask = Sprite("Npc", 8);
            outOfMask = Sprite("Back", 0);
            // A scene object with no renderer, as a grouping parent may hold.
            new GameObject("Group") { layer = 8 }.AddComponent<SceneObject>();
            var center = new GameObject("Center").AddComponent<RecoverCenter>();
            center.type = type;
            return center;
        }

        static SceneObject Sprite(string name, int layer)
        {
            var go = new GameObject(name);
            go.layer = layer;
            // Sprite.Create uses 100 pixels per unit by default, so the 100-pixel sprite is 1 unit
            // wide. Scaled by 4, it spans world x -2..2, which is the width w used in the
            // assertions.
            go.transform.localScale = new Vector3(4, 2, 1);
            go.AddComponent<SpriteRenderer>().sprite = UnityEngine.Sprite.Create(new Texture2D(100, 100), new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f));
            return go.AddComponent<SceneObject>();
        }

        /// <summary>
        /// All expected points lie on the z = 0 plane. At one depth, viewport x is linear in world
        /// x, so differences of Vx compare lengths.
        /// </summary>
        float Vx(float x) { return cam.WorldToViewportPoint(new Vector3(x, 0, 0)).x; }

        [Fact]
        public void SpanGrowsWithTheCentreAndRecoverFactorRampsOverSmoothDistance()
        {
            var center = Build(RecoverCenter.Type.Horizontal);
            var probe = new GameObject("Probe");
            var action = AddActionFsm<GetTimeRecoverFactor>(probe, out PlayMakerFSM fsm);
            fsm.FsmVariables.Add(new FsmFloat("f"));
            // Binding factor to the FSM variable "f" lets the test read the result through
            // FindFsmFloat.
            action.factor = new FsmFloat { UseVariable = true, Name = "f" };
            Step();
            Assert.Equal(-1.5f, center.leftX);
            // The probe sits at the origin, inside the initial span -1.5..1.5, so the factor is 1.
            Assert.Equal(1f, fsm.FsmVariables.FindFsmFloat("f").Value);

            center.transform.position = new Vector3(3, 0, 0);
            probe.transform.position = new Vector3(-1.75f, 0, 0);
            Step();
            // After the centre moves to x = 3, the left bound stays at -1.5 and the right bound
            // grows to 3 + 1.5 = 4.5. The span widens and does not slide.
            Assert.Equal(-1.5f, center.leftX);
            Assert.Equal(4.5f, center.rightX);
            // The probe is 0.25 past the left bound, and the ramp is one unit long: 1 - 0.25 =
            // 0.75. At x = 5 it is 0.5 past the right bound, giving 0.5. At x = -3 it is 1.5 past,
            // and the factor is clamped to 0.
            Assert.Equal(0.75f, fsm.FsmVariables.FindFsmFloat("f").Value, 4);
            probe.transform.position = new Vector3(5f, 0, 0);
            Step();
            Assert.Equal(0.5f, fsm.FsmVariables.FindFsmFloat("f").Value, 4);
            probe.transform.position = new Vector3(-3f, 0, 0);
            Step();
            Assert.Equal(0f, fsm.FsmVariables.FindFsmFloat("f").Value);

            Assert.Equal(CameraEffect.GrayscaleType.Horizontal, effect.grayscaleType);
            Assert.Equal(Vx(-1.5f), effect.grayscaleLeft, 4);
            Assert.Equal(Vx(4.5f), effect.grayscaleRight, 4);
            Assert.Equal(Vx(-1.5f) - Vx(-2.5f), effect.grayscaleSmooth, 4);
            float w = Vx(2) - Vx(-2);
            Assert.True(inMask.useHorizontalGrayscale);
            // The object's value is normalised to its own width. The bound -1.5 lies 0.5 into a
            // sprite 4 wide, giving 0.125.
            Assert.Equal((Vx(-1.5f) - Vx(-2)) / w, inMask.grayscaleLeft, 4);
            var block = new MaterialPropertyBlock();
            inMask.GetComponent<Renderer>().GetPropertyBlock(block);
            // The property block packs the values as left, right, smooth and smooth.
            Assert.Equal(new Vector4(inMask.grayscaleLeft, inMask.grayscaleRight, inMask.grayscaleSmooth, inMask.grayscaleSmooth), block.GetVector("_GrayscaleParameter"));
            Assert.False(outOfMask.useHorizontalGrayscale);
        }

        [Fact]
        public void CircleWindowAndValuesUseTheFartherBound()
        {
            var center = Build(RecoverCenter.Type.Circle);
            // Moving the centre to -1 extends the left bound to -1 - 1.5 = -2.5 and keeps the
            // right bound at 1.5. The farther bound is 2.5 from the centre, so the radius is 2.5
            // and the smoothing width is 1.
            center.transform.position = new Vector3(-1, 0, 0);
            Step();
            Assert.Equal(1.5f, center.rightX);
            Assert.Equal(-2.5f, center.leftX);
            Assert.Equal(CameraEffect.GrayscaleType.OutOfCircle, effect.grayscaleType);
            Assert.Equal(Vx(-1), effect.grayscaleCenter.x, 4);
            Assert.Equal(Vx(1.5f) - Vx(-1), effect.grayscaleRadius, 4);
            Assert.Equal(Vx(2.5f) - Vx(1.5f), effect.grayscaleSmooth, 4);
            Assert.True(inMask.useCircleGrayscale);
            Assert.False(inMask.useHorizontalGrayscale);
            // The radius of 2.5, divided by the sprite width of 4, gives 0.625.
            Assert.Equal((Vx(1.5f) - Vx(-1)) / (Vx(2) - Vx(-2)), inMask.grayscaleRadius, 4);

            // The distances from (-1, 0) are 2.4 (inside the radius, so 1), 3 (0.5 into the ramp,
            // so 0.5) and 3.6 (past the ramp, clamped to 0).
            Assert.Equal(1f, center.GetRecoverValue(new Vector3(-1, 2.4f, 0)));
            Assert.Equal(0.5f, center.GetRecoverValue(new Vector3(2f, 0, 0)), 4);
            Assert.Equal(0f, center.GetRecoverValue(new Vector3(-1, 3.6f, 0)));
        }

        [Fact]
        public void RecoverFactorReadsTheCounterCentreAndKeepsItsValueWithoutACentre()
        {
            var owner = new GameObject("Npc");
            var counter = owner.AddComponent<CounterObject>();
            counter.effectCenter = new GameObject("Effect").transform;
            // The effect centre is at x = 9, away from the owner at the origin, so the factor
            // shows which position is read.
            counter.effectCenter.position = new Vector3(9, 0, 0);
            var action = AddActionFsm<GetTimeRecoverFactor>(owner, out PlayMakerFSM fsm);
            action.factor = 0.25f;
            action.isEveryFrame = false;
            Step();
            // With no RecoverCenter in the scene, the preset 0.25 is kept, and the action finishes
            // because isEveryFrame is false.
            Assert.Equal(0.25f, action.factor.Value);
            Assert.True(action.Finished);
            var center = new GameObject("Center").AddComponent<RecoverCenter>();
            center.smoothDistance = 16f;
            fsm.SetState("State");
            // The right bound is at 1.5, so the point is 7.5 units past it: 1 - 7.5/16 = 8.5/16.
            Assert.Equal(8.5f / 16f, action.factor.Value, 4);
        }

        [Fact]
        public void RecoverPointFollowsTheCentreDepthOnly()
        {
            var point = new GameObject("Point").AddComponent<RecoverPoint>();
            point.transform.position = new Vector3(1, 2, 3);
            Step();
            Assert.Equal(new Vector3(1, 2, 3), point.transform.position);
            new GameObject("Center").AddComponent<RecoverCenter>().transform.position = new Vector3(5, 5, 7);
            Step();
            // Only z is copied from the centre. Without a centre the point keeps its own position.
            Assert.Equal(new Vector3(1, 2, 7), point.transform.position);
        }
    }
}

/*
 * Exercises the counter dial, the arrow effect, the CircleEffect ring and the SyncPosition
 * follower by stepping the scene and reading transforms, colours and shader values. Dialed builds
 * an NPC that has two one-state phases and an effect template, and the tests that use it call Step
 * once before touching phases. The dial tests then push and pop phases and check that rings,
 * pointer angle and colours change after enough steps for the animation to finish. The
 * SyncPosition test sets its fields on an inactive object, so Awake sees them only when the object
 * is activated.
 */
using UnityEngine;
using Xunit;

namespace Clock.Tests.Jobs
{
    public class CounterDialTests : SceneTest
    {
        // The counter effect prefab the inspector gives: kept under an inactive holder, as a template.
        internal static GameObject EffectPrefab()
        {
            var holder = new GameObject("Prefabs");
            // With the holder inactive, the template and its CounterEffect and SyncPosition are
            // inactive in the hierarchy, so the template itself never updates.
            holder.SetActive(false);
            var fx = new GameObject("CounterEffect", typeof(SpriteRenderer), typeof(CounterEffect), typeof(SyncPosition));
            fx.transform.parent = holder.transform;
            // The children are found by name later: PointerAngle reads "Pointer".
            new GameObject("Pointer", typeof(SpriteRenderer)).transform.parent = fx.transform;
            new GameObject("Arrow", typeof(SpriteRenderer)).transform.parent = fx.transform;
            return fx;
        }

        static CounterObject Dialed()
        {
            // P and Q each hold the single state "A" with period 1. Q is pushed later to add a
            // second ring.
            var co = Npc.Make(Npc.Phase("P", new[] { "A" }, new[] { 1f }), Npc.Phase("Q", new[] { "A" }, new[] { 1f }));
            co.GetComponent<PlayMakerFSM>().AddState("A");
            co.effectPrefab = EffectPrefab();
            // With the NPC at the origin, the dial is expected at offset (0, 1, 0) and at uniform
            // scale 2.
            co.effectOffset = new Vector3(0, 1, 0);
            co.effectScale = 2;
            return co;
        }

        static float PointerAngle(GameObject fx)
        {
            // This reads the local z Euler angle, which Unity keeps in 0..360. That is why a
            // quarter turn backwards reads as 270 and not -90.
            return fx.transform.Find("Pointer").localEulerAngles.z;
        }

        [Fact]
        public void DialShowsOneRingPerPhaseAndFadesOut()
        {
            var co = Dialed();
            Step();
            // Percent 0.25 is a quarter turn, so the pointer reads 360 - 90 = 270 degrees.
            co.topPhase.percent = 0.25f;
            co.CreateCounterEffect(0.1f);
            var fx = co.currentEffectGO;
            var dial = fx.GetComponent<CounterEffect>();
            Assert.Equal(new Vector3(0, 1, 0), fx.transform.position);
            Assert.Equal(new Vector3(2, 2, 2), fx.transform.localScale);
            Assert.Equal(1, dial.GetCounterCount());
            Assert.Equal(0.25f, dial.GetPercent());
            Assert.Equal(270f, PointerAngle(fx), 2);

            // Six steps are enough for the fade-in to reach alpha 1.
            Step(6);
            Assert.Equal(1f, dial.alpha);
            var ring0 = fx.transform.Find("_Counter_0").GetComponent<SpriteRenderer>();
            Assert.Equal(dial.activateColor, ring0.color);
            // Rings draw below the pointer: sorting order -1 for the ring against 1 for the
            // pointer.
            Assert.Equal(-1, ring0.sortingOrder);
            Assert.Equal(1, fx.transform.Find("Pointer").GetComponent<SpriteRenderer>().sortingOrder);
            // The dial follows the NPC plus the offset: (3, 0, 0) + (0, 1, 0) = (3, 1, 0).
            co.transform.position = new Vector3(3, 0, 0);
            Step();
            Assert.Equal(new Vector3(3, 1, 0), fx.transform.position);

            // A new phase adds an active ring at 0 (an unknown one none); the pointer runs back and
            // the old ring turns red.
            co.AddPhase("Q");
            // An unknown phase name adds no ring, so the count stays 2.
            co.AddPhase("Unknown");
            Assert.Equal(2, dial.GetCounterCount());
            Assert.Equal(0f, dial.GetPercent());
            // Seventeen steps let the pointer swing back to 0. The angle is taken mod 360 because
            // it may read 360.
            Step(17);
            Assert.Equal(0f, PointerAngle(fx) % 360f, 1);
            Assert.InRange(ring0.color.r, 0.95f, 1.1f);
            Assert.InRange(ring0.color.b, -0.1f, 0.05f);

            // After popping Q, the pointer returns to P's 0.25 (270 degrees) and ring 0 regains
            // its blue.
            co.RemovePhase();
            Step(17);
            Assert.Equal(1, dial.GetCounterCount());
            Assert.Null(fx.transform.Find("_Counter_1"));
            Assert.Equal(270f, PointerAngle(fx), 1);
            Assert.InRange(ring0.color.b, 0.9f, 1.2f);

            // The 0.1 s fade keeps the dial alive but fading after three steps, and destroys it
            // after three more.
            co.DestroyCounterEffect(0.1f);
            Step(3);
            Assert.True(fx);
            Assert.True(dial.alpha < 1f);
            Step(3);
            Assert.False(fx);
            Assert.True(co.currentEffectGO == null);
        }

        [Fact]
        public void ClearPhaseDropsTheDialAndInitMarksOnlyTheLastRingActive()
        {
            var co = Dialed();
            Step();
            co.AddPhase("Q");
            // A second CreateCounterEffect reuses the live dial instead of making another.
            co.CreateCounterEffect();
            var fx = co.currentEffectGO;
            co.CreateCounterEffect();
            Assert.Same(fx, co.currentEffectGO);
            var dial = fx.GetComponent<CounterEffect>();
            Assert.Equal(2, dial.GetCounterCount());
            var c = fx.transform.Find("_Counter_0").GetComponent<SpriteRenderer>().color;
            // Alpha is forced to 1 so that only the colour is compared, whatever the fade has
            // reached.
            c.a = 1;
            Assert.Equal(dial.deactivateColor, c);
            // ClearPhase drops the reference at once, but the object is gone only after the next
            // Step.
            co.ClearPhase();
            Assert.Null(co.currentEffectGO);
            Step();
            Assert.False(fx);
        }

        [Fact]
        public void CircleEffectWrapsThetaAndFeedsTheShader()
        {
            var ring = new GameObject("Ring", typeof(SpriteRenderer), typeof(CircleEffect)).GetComponent<CircleEffect>();
            // -90 wraps to 270 on update. The shader vector carries theta in radians in its y and
            // 0.5 in w.
            ring.theta = -90f;
            Step();
            Assert.Equal(270f, ring.theta);
            var block = new MaterialPropertyBlock();
            ring.GetComponent<Renderer>().GetPropertyBlock(block);
            Assert.Equal(new Vector4(0f, 270f * Mathf.Deg2Rad, 0f, 0.5f), block.GetVector("radianUV"));
            // 730 wraps to 730 - 720 = 10.
            ring.theta = 730f;
            Step();
            Assert.Equal(10f, ring.theta, 3);
        }

        [Fact]
        public void ArrowFromResourcesFollowsTheObject()
        {
            var co = Dialed();
            Step();
            // The arrow is named "NPC's Arrow Effect", takes the same offset and scale as the
            // dial, and is reused while it is alive.
            co.CreateArrowEffect();
            var arrow = co.currentArrowGO;
            co.CreateArrowEffect();
            Assert.Same(arrow, co.currentArrowGO);
            Assert.Equal("NPC's Arrow Effect", arrow.name);
            Assert.Equal(new Vector3(0, 1, 0), arrow.transform.position);
            Assert.Equal(new Vector3(2, 2, 2), arrow.transform.localScale);
            co.transform.position = new Vector3(-2, 0, 0);
            Step();
            Assert.Equal(new Vector3(-2, 1, 0), arrow.transform.position);
            // After the arrow is destroyed and a Step runs, CreateArrowEffect makes a new one.
            co.DestroyArrowEffect();
            Step();
            Assert.False(arrow);
            co.CreateArrowEffect();
            Assert.True(co.currentArrowGO);
        }

        [Fact]
        public void SyncPositionTracksTheMidpointInItsModeWithLockedAxes()
        {
            var a = new GameObject("A").transform;
            var b = new GameObject("B").transform;
            b.position = new Vector3(4, 2, 0);
            var go = new GameObject("Follower");
            // The object stays inactive while its fields are set, so Awake runs only at
            // SetActive(true), with target, secondary target and offset already in place.
            go.SetActive(false);
            go.transform.position = new Vector3(9, 9, 9);
            var sync = go.AddComponent<SyncPosition>();
            sync.target = a;
            sync.seconderyTarget = b;
            sync.initOffset = new Vector3(0, 0, 1);
            sync.lockX = true;
            sync.mode = SyncPosition.SyncMode.Late;
            go.SetActive(true);
            // The midpoint of (0, 0, 0) and (4, 2, 0) is (2, 1, 0). Adding initOffset gives (2, 1,
            // 1), and lockX keeps the old x 9, giving (9, 1, 1).
            Step();
            Assert.Equal(new Vector3(9, 1, 1), go.transform.position);

            // A target given after Awake still gets initOffset.
            var late = new GameObject("Late");
            late.SetActive(false);
            var lateSync = late.AddComponent<SyncPosition>();
            lateSync.initOffset = new Vector3(0, 0, 1);
            late.SetActive(true);
            lateSync.target = a;
            Step();
            // With no secondary target, the follower sits on A plus the offset: (0, 0, 0) + (0, 0,
            // 1).
            Assert.Equal(new Vector3(0, 0, 1), late.transform.position);

            // Physical mode moves only on fixed steps.
            sync.mode = SyncPosition.SyncMode.Physical;
            b.position = new Vector3(4, 4, 0);
            // A fixedDeltaTime of 0 runs no fixed step, so y keeps 1. At 0.02 the midpoint of y 0
            // and 4 gives 2.
            Time.fixedDeltaTime = 0f;
            Step();
            Assert.Equal(1f, go.transform.position.y);
            Time.fixedDeltaTime = 0.02f;
            Step();
            Assert.Equal(2f, go.transform.position.y);
        }
    }
}

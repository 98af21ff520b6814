/*
 * Tests an emitter that spawns copies of an inactive particle template at rate per second and
 * sends each along a Bezier path to a target over objectPeriod seconds. Particles fade over the
 * last objectFadeDistance units and are destroyed one particle lifetime after they arrive. Give
 * sends particles from the emitter to the target, absorb sends them from the target back to the
 * emitter, and StopEffect ends spawning. Each Step here is 0.125 s.
 */
using UnityEngine;
using Xunit;

namespace Clock.Tests.Jobs
{
    public class EnergyParticleTests : SceneTest
    {
        // The particle prefab waits under an inactive holder, as an asset outside the live scene.
        static EnergyParticleEmitter Emitter()
        {
            var holder = new GameObject("Prefabs");
            holder.SetActive(false);
            var prefab = new GameObject("Particle");
            prefab.transform.SetParent(holder.transform, false);
            prefab.AddComponent<EnergyParticleObject>();
            prefab.GetComponent<ParticleSystem>().startLifetime = 0.25f;
            var e = new GameObject("Emitter").AddComponent<EnergyParticleEmitter>();
            e.target = new GameObject("Target");
            e.target.transform.position = new Vector3(4, 0, 0);
            e.particlePrefab = prefab;
            // Rate 4 spawns one particle every 0.25 s, or every two steps.
            e.rate = 4;
            e.objectPeriod = 0.5f;
            e.objectBezierDistance = 0;   // control point on the start: the path is deterministic
            e.objectFadeDistance = 2;
            return e;
        }

        static EnergyParticleObject[] Particles() { return Object.FindObjectsOfType<EnergyParticleObject>(); }

        [Fact]
        public void GiveEffectFliesParticlesToTheTargetFadesAndDestroysThem()
        {
            var e = Emitter();
            e.PlayGiveEffect();
            // No particle exists after one step. The first appears after the second step, at 0.25
            // s.
            Step(1, 0.125f);
            Assert.Empty(Particles());
            Step(1, 0.125f);
            var first = Assert.Single(Particles());
            Assert.Same(e.target, first.endTarget);
            Step(4, 0.125f);   // t 0.75: (1 - t^2) P0 + t^2 P2
            // By now particles have spawned at 0.25, 0.5 and 0.75 s, giving three.
            Assert.Equal(3, Particles().Length);
            // With P0 at the origin and P2 at x 4, 0.75 squared times 4 gives x = 2.25.
            Assert.Equal(2.25f, first.transform.position.x, 4);
            // The remaining distance 4 - 2.25 = 1.75 over the fade distance 2 gives alpha 0.875.
            Assert.Equal(0.875f, first.GetComponent<ParticleSystem>().startColor.a, 4);
            Step(1, 0.125f);
            Assert.Equal(e.target.transform.position, first.transform.position);
            Assert.Equal(0f, first.GetComponent<ParticleSystem>().startColor.a);
            Step(2, 0.125f);   // one particle lifetime after arriving
            Assert.False(first);
        }

        [Fact]
        public void AbsorbReplacesGiveAndStopEffectEndsSpawning()
        {
            var e = Emitter();
            e.PlayGiveEffect();
            // Absorb replaces give: the particle starts on the target at (4, 0, 0) and flies to
            // the emitter.
            e.PlayAbsorbEffect();
            Step(3, 0.125f);
            var p = Assert.Single(Particles());
            Assert.Equal(new Vector3(4, 0, 0), p.transform.position);
            Assert.Same(e.gameObject, p.endTarget);
            e.StopEffect();
            // After StopEffect no new particle spawns.
            Step(4, 0.125f);
            Assert.Single(Particles());
        }

        [Fact]
        public void NoTargetOrNoRateSpawnsNothing()
        {
            var e = Emitter();
            GameObject target = e.target;
            // Without a target, neither effect spawns anything. With rate 0, give spawns nothing
            // either.
            e.target = null;
            e.PlayGiveEffect();
            e.PlayAbsorbEffect();
            Step(4, 0.125f);
            Assert.Empty(Particles());
            e.target = target;
            e.rate = 0;
            e.PlayGiveEffect();
            Step(4, 0.125f);
            Assert.Empty(Particles());
        }
    }
}

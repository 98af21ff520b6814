/*
 * Tests a wind environment that pushes SpriteRenderer objects flagged for liquefy. Each frame it
 * writes a blow offset, strength, direction and texture onto the SceneObject and into its
 * renderer's property block. A ControlWind action freezes or restarts the winds, including one
 * created while they are stopped. Liquefy builds a test object with the flag on or off.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Clock.Actions;
using Xunit;

namespace Clock.Tests.Jobs
{
    public class WindTests : SceneTest
    {
        static SceneObject Liquefy(Vector3 position, bool useLiquefy = true)
        {
            var go = new GameObject("Leaf");
            go.transform.position = position;
            go.AddComponent<SpriteRenderer>();
            var so = go.AddComponent<SceneObject>();
            so.useLiquefy = useLiquefy;
            return so;
        }

        [Fact]
        public void WindBlowsLiquefyObjectsAlongItsAngle()
        {
            var wind = new GameObject("Wind").AddComponent<WindEnvironment>();
            wind.transform.position = new Vector3(1, 0, 0);
            // An angle of π/2 points the wind along +y, and speed 2 moves the offset 0.5 along y
            // per 0.25 s frame.
            wind.windAngle = Mathf.PI / 2;
            wind.windSpeed = 2;
            wind.windStrength = 0.3f;
            wind.blowTex = new Texture2D(4, 4);
            var leaf = Liquefy(new Vector3(3, 2, 0));
            var rock = Liquefy(Vector3.zero, false);
            Step(1, 0.25f);   // in the first frame the offset starts at the object's place seen from the wind
            // The leaf at (3, 2), seen from the wind at (1, 0), gives the start offset (2, 2).
            // Strength is still 0 in this first frame.
            Assert.Equal(new Vector4(2, 2, 0, 0), leaf.blowTexParam);
            Step(2, 0.25f);
            Vector4 p = leaf.blowTexParam;
            Assert.Equal(2f, p.x, 4);
            // Two more 0.25 s frames add 2 × 0.5 = 1 to y, so y goes from 2 to 3 while x stays 2.
            Assert.Equal(3f, p.y, 4);
            Assert.Equal(0.3f, p.z);
            Assert.Equal(1f, leaf.blowDirection.y, 4);
            Assert.Same(wind.blowTex, leaf.blowTex);
            var block = new MaterialPropertyBlock();
            leaf.GetComponent<Renderer>().GetPropertyBlock(block);
            Assert.Equal(p, block.GetVector("_BlowTexParam"));
            // The object with the flag off is expected to keep Vector4.one instead of receiving
            // wind values.
            Assert.Equal(Vector4.one, rock.blowTexParam);
        }

        [Fact]
        public void ControlWindFreezesAndRestartsTheWinds()
        {
            var wind = new GameObject("Wind").AddComponent<WindEnvironment>();
            wind.windStrength = 0.5f;
            var leaf = Liquefy(Vector3.zero);
            var stop = AddActionFsm<ControlWind>(new GameObject("Control"), out PlayMakerFSM fsm, "Stop");
            stop.isEveryFrame = true;
            fsm.AddState("Go").AddAction<ControlWind>().isStop = false;
            // Stop runs every frame, so three 0.5 s frames leave the offset where it began while
            // strength 0.5 is still written.
            Step(3, 0.5f);
            Assert.Equal(0f, leaf.blowTexParam.x);   // frozen at its start offset
            Assert.Equal(0.5f, leaf.blowTexParam.z);
            var later = new GameObject("Later").AddComponent<WindEnvironment>();
            Step(1, 0.5f);
            // A wind made while stopped starts with windScale 0, so it is frozen as well.
            Assert.Equal(0f, later.windScale);
            fsm.SetState("Go");
            // After Go, one 0.5 s frame is expected to take x from 0 to 1.
            Step(1, 0.5f);
            Assert.Equal(1f, leaf.blowTexParam.x, 4);   // both winds push again
        }
    }
}

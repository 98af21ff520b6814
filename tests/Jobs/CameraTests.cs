/*
 * Tests for the camera rig. They cover CameraFollow chasing a target with smoothing, offsets, area
 * clamping, fixed-step physical mode and a secondary target. They also cover CameraManager
 * ordering its CameraEffect cameras and finding them by layer, and CameraEffect copying its
 * settings into its material. The last test has GrayWorld and ColorWorld grow and then shrink a
 * grayscale mask. Rig fills the shared fields: a rig at z -10 holding two effect cameras, the
 * manager and the follower, plus a player target at the origin.
 */
using System;
using System.Reflection;
using UnityEngine;
using HutongGames.PlayMaker;
using Clock.Actions;
using Xunit;

namespace Clock.Tests.Jobs
{
    public class CameraTests : SceneTest
    {
        CameraFollow follow;
        CameraManager manager;
        CameraEffect back, front;
        GameObject target;
        /// <summary>
        /// This is half the visible width at depth 10 for a 60° vertical field of view and a 16:9
        /// aspect, about 10.26. The clamping, pull-back and viewport expectations use it.
        /// </summary>
        static readonly float HalfW = 10f * Mathf.Tan(30f * Mathf.Deg2Rad) * 16f / 9f;

        void Rig(CameraFollow.CameraFollowMode mode, float smooth)
        {
            var rig = new GameObject("Rig");
            rig.transform.position = new Vector3(0, 0, -10);
            back = Effect("Back", rig);
            back.GetComponent<Camera>().tag = "MainCamera";
            front = Effect("Front", rig);
            manager = rig.AddComponent<CameraManager>();
            manager.cameras = new[] { back, front };
            target = new GameObject("Player");
            // The follower is fetched rather than added, so the test depends on the components
            // above having put a CameraFollow on the rig.
            follow = rig.GetComponent<CameraFollow>();
            follow.target = target;
            follow.mode = mode;
            follow.smooth = smooth;
        }

        static CameraEffect Effect(string name, GameObject rig)
        {
            var go = new GameObject(name);
            go.transform.SetParent(rig.transform);
            // A non-zero local position that the first frame is expected to reset to zero.
            go.transform.localPosition = new Vector3(3, 3, 3);
            var e = go.AddComponent<CameraEffect>();
            e.renderShader = Shader.Find("Clock/CameraEffect");
            return e;
        }

        static Material Mat(CameraEffect e)
        {
            // Reads CameraEffect's non-public material so the shader values it received can be
            // checked.
            return (Material)typeof(CameraEffect).GetField("renderMaterial", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(e);
        }

        [Fact]
        public void CameraFollowsSmoothlyWithOffsetAndClampsToItsArea()
        {
            Rig(CameraFollow.CameraFollowMode.Normal, 0.5f);
            // Neither the x of 5 nor the z of 99 survives. The first frame's offset is (0, 2,
            // -10): the y is kept and the z comes from the rig's own depth.
            follow.initOffset = new Vector3(5, 2, 99);
            back.GetComponent<Camera>().clearFlags = CameraClearFlags.Depth;
            manager.coverColor = Color.red;
            Step();
            Assert.Equal(new Vector3(0, 2, -10), follow.offset);
            // Smooth 0.5 moves halfway per frame: from (0, 0) toward target plus offset (0, 2),
            // giving y 1.
            Assert.Equal(new Vector3(0, 1, -10), follow.transform.position);
            Assert.Equal(Vector3.zero, back.transform.localPosition);
            target.transform.position = new Vector3(4, 0, 0);
            // Halfway from (0, 1) toward (4, 2) gives (2, 1.5).
            Step();
            Assert.Equal(new Vector3(2, 1.5f, -10), follow.transform.position);

            var area = new GameObject("Area").AddComponent<BoxCollider2D>();
            area.size = new Vector2(24, 16);
            follow.cameraShowArea = area;
            target.transform.position = new Vector3(30, 0, 0);
            // FinishFollowing jumps straight to the goal, and the 24-wide area centered at the
            // origin then limits x to 12 minus HalfW, about 1.74. A y of 2 fits because half the
            // view height, about 5.77, is under the area's half height of 8.
            follow.FinishFollowing();
            Assert.Equal(12f - HalfW, follow.transform.position.x, 3);
            Assert.Equal(2f, follow.transform.position.y, 4);

            // As the first list entry, back is the camera the follower uses. It renders first and
            // is given a skybox clear despite the Depth set above. Front renders last with a
            // colour clear and carries the cover colour.
            Assert.Same(back.GetComponent<Camera>(), follow.usingCamera);
            Assert.True(back.isFirstRendering && !back.isLastRendering && !back.useCoverColor);
            Assert.True(!front.isFirstRendering && front.isLastRendering && front.useCoverColor);
            Assert.Equal(CameraClearFlags.Skybox, back.GetComponent<Camera>().clearFlags);
            Assert.Equal(CameraClearFlags.Color, front.GetComponent<Camera>().clearFlags);
            // The last camera's material receives a transparent clear colour and the manager's red
            // cover colour.
            Assert.Equal(new Color(0, 0, 0, 0), Mat(front).GetColor("_ClearColor"));
            Assert.Equal(Color.red, Mat(front).GetColor("_CoverColor"));

            // Empty first and last slots: the set cameras still render, follow and answer.
            manager.cameras = new[] { null, front, back, null };
            Step();
            Assert.Same(front.GetComponent<Camera>(), follow.usingCamera);
            Assert.True(front.isFirstRendering && back.isLastRendering && !back.useCoverColor);
            Assert.Equal(Color.clear, manager.coverColor);
            // The layer 0 lookup skips the empty slot and returns front, the first set camera.
            Assert.Same(front, manager.GetCameraEffect(0));
            GameObject.Destroy(back.gameObject);
            Step();
            // Once back's object is destroyed, the next frame leaves its material reference null.
            Assert.True(Mat(back) == null);
        }

        [Fact]
        public void PhysicalModeMovesOnFixedStepsAndASecondaryTargetPullsBack()
        {
            Rig(CameraFollow.CameraFollowMode.Physical, 1f);
            follow.freezeZ = false;
            follow.initOffset = new Vector3(0, 0, -10);
            follow.targetRange = 0.5f;
            target.transform.position = new Vector3(-8, 0, 0);
            // The first 0.01 s frame leaves the camera in place, and the second puts it fully on
            // the target with smooth 1. This is consistent with physical mode moving only on fixed
            // steps.
            Step(1, 0.01f);
            Assert.Equal(new Vector3(0, 0, -10), follow.transform.position);
            Step(1, 0.01f);
            Assert.Equal(new Vector3(-8, 0, -10), follow.transform.position);

            follow.transform.position = new Vector3(0, 0, -10);
            follow.secondaryTarget = new GameObject("Npc");
            follow.secondaryTarget.transform.position = new Vector3(8, 0, 0);
            // The secondary target's offset as a share of the half width, over targetRange: (8 /
            // 10.26) / 0.5 is about 1.56.
            float ratio = (8f / HalfW) / 0.5f;
            Step(2, 0.01f);
            // The camera aims between the targets at -8 and 8, so x is 0. It pulls back by 10 *
            // (ratio - 1), about 5.6, to a z of about -15.6.
            Assert.Equal(0f, follow.transform.position.x, 4);
            Assert.Equal(-10f - 10f * (ratio - 1f), follow.transform.position.z, 3);
        }

        [Fact]
        public void OwnCameraKeepsItsDriftedDepthAndAimsBetweenTwoTargets()
        {
            var camGo = new GameObject("Cam");
            camGo.transform.position = new Vector3(0, 0, -10);
            camGo.AddComponent<Camera>();
            // Here CameraFollow sits on the camera object itself, with no rig or manager.
            follow = camGo.AddComponent<CameraFollow>();
            follow.target = new GameObject("Player");
            follow.mode = CameraFollow.CameraFollowMode.Normal;
            follow.smooth = 1f;
            follow.freezeZ = false;
            follow.initOffset = new Vector3(0, 0, -10);
            Step();
            // The depth is moved by hand. With freezeZ off, the following frames keep -15.6
            // instead of returning to the initial offset's -10.
            camGo.transform.position = new Vector3(0, 0, -15.6f);
            Step(3);
            Assert.Equal(-15.6f, camGo.transform.position.z, 4);
            follow.secondaryTarget = new GameObject("Npc");
            follow.secondaryTarget.transform.position = new Vector3(4, 0, 0);
            // With smooth 1 the camera goes straight to the midpoint between the player at 0 and
            // the secondary target at 4.
            Step();
            Assert.Equal(2f, camGo.transform.position.x, 4);
        }

        [Fact]
        public void CameraEffectPassesSetGrayscaleBlurAndLayerLookup()
        {
            Rig(CameraFollow.CameraFollowMode.Normal, 1f);
            back.grayscale = 0.5f;
            back.blurIterations = 2;
            back.blurSize = 3;
            front.grayscale = 0.25f;
            front.grayscaleType = CameraEffect.GrayscaleType.Horizontal;
            front.grayscaleLeft = 0.2f;
            front.grayscaleRight = 0.6f;
            front.grayscaleSmooth = 0.1f;
            // Back sees layer 0 only, and front sees layers 0 and 8; the lookups at the end rely
            // on this.
            back.GetComponent<Camera>().cullingMask = 1;
            front.GetComponent<Camera>().cullingMask = 1 | 1 << 8;
            // An effect without a shader makes Step throw, yet back and front already hold their
            // new material values afterwards.
            var noShader = new GameObject("NoShader").AddComponent<CameraEffect>();
            Assert.Throws<NullReferenceException>(() => Step());
            Assert.Equal(0.5f, Mat(back).GetFloat("_Grayscale"));
            Assert.Equal(3f, Mat(back).GetFloat("_BlurSize"));
            // The horizontal type packs left, right and smooth into one vector, with smooth
            // filling both z and w.
            Assert.Equal(new Vector4(0.2f, 0.6f, 0.1f, 0.1f), Mat(front).GetVector("_GrayscaleParameter"));
            Assert.Same(back, manager.GetCameraEffect(0));
            // Layer 0 returns back, the first camera that sees it; only front sees layer 8, and no
            // camera sees layer 9.
            Assert.Same(front, manager.GetCameraEffect(8));
            Assert.Null(manager.GetCameraEffect(9));
        }

        [Fact]
        public void GrayWorldWipeGrowsThenColorWorldShrinksToTheirEndEvents()
        {
            var camGo = new GameObject("Cam");
            camGo.transform.position = new Vector3(0, 0, -10);
            var mask = camGo.AddComponent<GrayscaleMasked>();
            var start = new GameObject("Start").transform;
            // The start point sits HalfW to the right, on the right edge of the view from depth
            // 10, so the mask center's viewport x becomes 1.
            start.position = new Vector3(HalfW, 0, 0);
            var fsm = camGo.AddComponent<PlayMakerFSM>();
            var gray = fsm.AddState("Gray").AddAction<GrayWorld>();
            gray.startPosition = start;
            gray.speed = 8;
            gray.finishEvent = new FsmEvent("GRAY");
            fsm.Fsm.GetState("Gray").AddTransition("GRAY", "Color");
            var color = fsm.AddState("Color").AddAction<ColorWorld>();
            color.endPosition = new GameObject("End").transform;
            color.speed = 8;
            color.finishEvent = new FsmEvent("COLORED");
            fsm.Fsm.GetState("Color").AddTransition("COLORED", "Done");
            fsm.AddState("Done");

            // Five frames at speed 8 cover 10, the scale the wipe ends at, yet the state moves to
            // Color only on the sixth frame.
            Step(5, 0.25f);
            Assert.Equal("Gray", fsm.ActiveStateName);
            Assert.Equal(1f, mask.center.x, 4);
            Vector4 t = mask.material.GetVector("_MaskTransform");
            Assert.Equal(0.5f, t.x, 4);
            Assert.Equal(0.1f, t.z, 5);
            Step(1, 0.25f);
            Assert.Equal("Color", fsm.ActiveStateName);
            // Entering Color, the mask is at full scale 10 and centered in the viewport.
            Assert.Equal(10f, mask.scale);
            Assert.Equal(new Vector2(0.5f, 0.5f), mask.center);
            // Shrinking from 10 at speed 8 takes 1.25 s, so four 0.25 s frames are not enough and
            // the fifth reaches Done.
            Step(4, 0.25f);
            Assert.Equal("Color", fsm.ActiveStateName);
            Step(1, 0.25f);
            Assert.Equal("Done", fsm.ActiveStateName);
            Assert.Equal(0f, mask.scale);
            Assert.Equal(float.MaxValue, mask.material.GetVector("_MaskTransform").z);
        }
    }
}

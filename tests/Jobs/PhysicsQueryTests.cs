/*
 * Tests three physics actions, each run inside a PlayMaker FSM: a point-in-collider check, a 2D
 * trigger listener and a layer-collision toggle. Each test builds bare GameObjects with colliders
 * and attaches the action through AddActionFsm. It then advances frames with Step and checks the
 * stored result, the active state name or the global Physics2D layer matrix. Listen adds a
 * "Listen" state whose IN event leads to "In", so a state change shows that the event was sent.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Clock.Actions;
using Xunit;

namespace Clock.Tests.Jobs
{
    public class PhysicsQueryTests : SceneTest
    {
        /// <summary>
        /// Makes a small target: a 0.1-radius circle collider placed at (x, y) on the z = 0 plane.
        /// </summary>
        static GameObject Body(float x, float y)
        {
            var go = new GameObject("Body");
            go.transform.position = new Vector3(x, y, 0);
            go.AddComponent<CircleCollider2D>().radius = 0.1f;
            return go;
        }

        [Fact]
        public void IsPointInCollider2dAnswersForTheFirstCollider()
        {
            var area = new GameObject("Area");
            area.AddComponent<BoxCollider2D>().size = new Vector2(2, 2);
            // The circle's offset puts its centre at x = 5. A point there lies only inside this
            // second collider, and the test expects false, so only the first collider (the box) is
            // consulted.
            area.AddComponent<CircleCollider2D>().offset = new Vector2(5, 0);
            // A body at (3, 0) lets the test show that a hit on another object's collider does not
            // count.
            Body(3, 0);
            var check = AddActionFsm<IsPointInCollider2d>(area, out PlayMakerFSM fsm);
            // The 2×2 box is centred on the origin and spans -1..1 on both axes, so (0.5, 0.5) is
            // inside it.
            check.point = new Vector2(0.5f, 0.5f);
            check.isEveryFrame = true;
            Step();
            Assert.True(check.storeResult.Value);
            check.point.Value = new Vector2(3, 0);   // only another object's collider there
            Step();
            Assert.False(check.storeResult.Value);
            check.point.Value = new Vector2(5, 0);   // the second collider of the same object
            Step();
            Assert.False(check.storeResult.Value);
        }

        static ListenTrigger2d Listen(GameObject trigger, GameObject target, out PlayMakerFSM fsm)
        {
            var listen = AddActionFsm<ListenTrigger2d>(trigger, out fsm, "Listen");
            listen.target = target;
            listen.sendEvent = new FsmEvent("IN");
            listen.isEveryFrame = true;
            fsm.Fsm.GetState("Listen").AddTransition("IN", "In");
            fsm.AddState("In");
            return listen;
        }

        [Fact]
        public void ListenTrigger2dSeesATargetEnterABoxTrigger()
        {
            var zone = new GameObject("Zone");
            var box = zone.AddComponent<BoxCollider2D>();
            box.size = new Vector2(2, 4);
            box.isTrigger = true;
            // The body's edges sit at y = 2.4..2.6, outside the 4-high box (-2..2). Moving it to y
            // = 1.5 puts it fully inside.
            var body = Body(0.5f, 2.5f);
            var listen = Listen(zone, body, out PlayMakerFSM fsm);
            Step();
            Assert.False(listen.storeResult.Value);
            Assert.Equal("Listen", fsm.ActiveStateName);
            body.transform.position = new Vector3(0.5f, 1.5f, 0);
            Step();
            Assert.True(listen.storeResult.Value);
            Assert.Equal("In", fsm.ActiveStateName);
        }

        [Fact]
        public void ListenTrigger2dUsesACircleUnlessABoxIsThere()
        {
            var ring = new GameObject("Ring");
            ring.AddComponent<CircleCollider2D>().radius = 1;
            // The body's near edge is at 1.05 - 0.1 = 0.95, which is inside the radius-1 circle,
            // so the first step fires IN.
            var body = Body(1.05f, 0);
            var listen = Listen(ring, body, out PlayMakerFSM fsm);
            Step();
            Assert.Equal("In", fsm.ActiveStateName);
            body.transform.position = new Vector3(1.2f, 0, 0);
            // Re-entering Listen runs the check at once. At x = 1.2 the body's edge is at 1.1,
            // outside the circle, so the result is false without a Step.
            fsm.SetState("Listen");
            Assert.False(listen.storeResult.Value);
            // The 4×0.5 box spans x from -2 to 2 and covers the body at 1.2. The move to "In"
            // shows that the box is used in preference to the circle once it exists.
            ring.AddComponent<BoxCollider2D>().size = new Vector2(4, 0.5f);
            Step();
            Assert.Equal("In", fsm.ActiveStateName);

            // This object has no collider. The preset true value must be reset to false, and no
            // event may be sent.
            var bare = Listen(new GameObject("Bare"), body, out PlayMakerFSM bareFsm);
            bare.storeResult.Value = true;
            Step();
            Assert.False(bare.storeResult.Value);
            Assert.Equal("Listen", bareFsm.ActiveStateName);
        }

        [Fact]
        public void IgnoreCollisionLayer2dSetsTheLayerPairByName()
        {
            var ignore = AddActionFsm<IgnoreCollisionLayer2d>(new GameObject("Rules"), out PlayMakerFSM fsm);
            ignore.layer1 = "NPC";
            ignore.layer2 = "Interaction Objects";
            ignore.ignoreCollision = true;
            var restore = fsm.AddState("Restore").AddAction<IgnoreCollisionLayer2d>();
            restore.layer1 = "Interaction Objects";
            restore.layer2 = "NPC";
            restore.ignoreCollision = false;
            Step();
            // The two names resolve to layers 8 and 9. The restore action lists them in the other
            // order, and both checks read the same symmetric layer pair.
            Assert.True(Physics2D.GetIgnoreLayerCollision(9, 8));
            // SetState runs the Restore action on entry, so the assertion needs no Step.
            fsm.SetState("Restore");
            Assert.False(Physics2D.GetIgnoreLayerCollision(8, 9));
        }
    }
}

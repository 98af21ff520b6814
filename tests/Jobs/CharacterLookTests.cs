/*
 * Checks how CharacterRenderer and the look actions drive the renderers of a three-part character:
 * sorting layer and orders spread around a root part, face and head swaps with their restore on
 * state exit or after a duration, per-part sprite and order overrides, and colour and sprite
 * changes. Each test calls Build first, then adds PlayMaker states holding the action under test
 * and steps the scene. Leaving a state through SetState is what runs the restore paths. Results
 * are read both from the part fields and from each renderer's MaterialPropertyBlock, where
 * textures and colours are expected to land too.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Clock.Actions;
using Xunit;

namespace Clock.Tests.Jobs
{
    public class CharacterLookTests : SceneTest
    {
        GameObject hero;
        CharacterRenderer cr;
        CharacterPartRenderer back, body, head;
        readonly Texture2D face = new Texture2D(4, 4), headTex = new Texture2D(4, 4);

        /// <summary>
        /// The three parts exist before the CharacterRenderer is added, and the first test expects
        /// partList to list them in child order. rootIndex 1 makes Body the part that carries
        /// sortingOrder 10, and headIndex 2 makes Head the face target. Only Head gets a sprite, so
        /// Back and Body start with none.
        /// </summary>
        void Build()
        {
            hero = new GameObject("Hero");
            back = Part("Back");
            body = Part("Body");
            head = Part("Head");
            head.sprite = headTex;
            cr = hero.AddComponent<CharacterRenderer>();
            cr.sortingLayerName = "Characters";
            cr.sortingOrder = 10;
            cr.rootIndex = 1;
            cr.headIndex = 2;
        }

        /// <summary>
        /// Each part gets a SpriteRenderer before its CharacterPartRenderer, since Block and Order
        /// read the Renderer on the same object.
        /// </summary>
        CharacterPartRenderer Part(string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(hero.transform);
            go.AddComponent<SpriteRenderer>();
            return go.AddComponent<CharacterPartRenderer>();
        }

        /// <summary>
        /// Reads back the renderer's current property block, where the tests expect sprites under
        /// _MainTex and colours under _Color.
        /// </summary>
        static MaterialPropertyBlock Block(Component c)
        {
            var b = new MaterialPropertyBlock();
            c.GetComponent<Renderer>().GetPropertyBlock(b);
            return b;
        }

        static int Order(Component c) { return c.GetComponent<Renderer>().sortingOrder; }

        [Fact]
        public void PartsGetLayerAndOrdersAndTheFaceIsChangedThenRestored()
        {
            Build();
            var action = AddActionFsm<ChangeFaceSprite>(hero, out PlayMakerFSM fsm, "Talk");
            action.faceSprite = face;
            action.isEveryFrame = true;
            action.resetOnExit = true;
            fsm.AddState("Idle");
            Step();
            Assert.Equal(new[] { back, body, head }, cr.partList);
            // Orders run from the root's order by index distance: Back at index 0 gets 10 + (0 -
            // 1) = 9, and Head at index 2 gets 10 + (2 - 1) = 11.
            Assert.Equal(new[] { 9, 10, 11 }, new[] { Order(back), Order(body), Order(head) });
            Assert.Equal("Characters", head.GetComponent<Renderer>().sortingLayerName);
            // The face lands both on the part's sprite field and in the property block texture.
            Assert.Same(face, head.sprite);
            Assert.Same(face, Block(head).GetTexture("_MainTex"));
            // Leaving Talk with resetOnExit set puts the head texture back in both places.
            fsm.SetState("Idle");
            Assert.Same(headTex, head.sprite);
            Assert.Same(headTex, Block(head).GetTexture("_MainTex"));
        }

        [Fact]
        public void OrderActionKeepsANoneLayerAndFacesRevertToTheFirstOriginal()
        {
            Build();
            var action = AddActionFsm<ChangeCharacterOrder>(hero, out PlayMakerFSM fsm);
            action.sortingOrder = 20;
            // The first order action sets no layer name and keeps Characters. This one leaves its
            // order unset, and Back reading -1 puts the root at 0.
            fsm.AddState("Front").AddAction<ChangeCharacterOrder>().sortingLayerName = "Front";
            Step();
            Assert.Equal(new[] { 19, 20, 21 }, new[] { Order(back), Order(body), Order(head) });
            Assert.Equal("Characters", body.GetComponent<Renderer>().sortingLayerName);
            fsm.SetState("Front");
            Assert.Equal("Front", body.GetComponent<Renderer>().sortingLayerName);
            Assert.Equal(-1, Order(back));

            // Two changes and then one revert give back the head texture rather than the first
            // face, so the revert goes to the sprite held before the first change.
            cr.ChangeFace(face);
            cr.ChangeFace(new Texture2D(2, 2));
            cr.RevertChangeFace();
            Assert.Same(headTex, head.sprite);
            // With headIndex -1 there is no head part, so ChangeFace leaves the sprite alone.
            cr.headIndex = -1;
            cr.ChangeFace(face);
            Assert.Same(headTex, head.sprite);

            var faceAction = AddActionFsm<ChangeFaceSprite>(hero, out PlayMakerFSM faceFsm);
            faceAction.faceSprite = face;
            faceAction.isEveryFrame = true;
            Step();
            // The action still reports Finished after one step even though no head part is set.
            Assert.True(faceAction.Finished);
            Assert.Same(headTex, head.sprite);
        }

        [Fact]
        public void NpcHeadSpriteSwapsForItsDurationOrUntilExit()
        {
            Build();
            var timed = AddActionFsm<NPCChangeHeadSprite>(hero, out PlayMakerFSM fsm);
            timed.headSprite = face;
            timed.hasDuration = true;
            // resetOnExit is off, so the swap back at the third step comes from the duration
            // alone.
            timed.resetOnExit = false;
            // The held swap has no duration: it finishes after one step but keeps the face until
            // its state is left.
            var held = fsm.AddState("Held").AddAction<NPCChangeHeadSprite>();
            held.headSprite = face;
            fsm.AddState("Idle");
            // Two steps of 0.05 s keep the face. The third step ends the timed swap and finishes
            // the action.
            Step(2, 0.05f);
            Assert.Same(face, head.sprite);
            Assert.Same(face, Block(head).GetTexture("_MainTex"));
            Step(1, 0.05f);
            Assert.Same(headTex, head.sprite);
            Assert.True(timed.Finished);
            fsm.SetState("Held");
            Step();
            Assert.True(held.Finished);
            Assert.Same(face, head.sprite);
            fsm.SetState("Idle");
            Assert.Same(headTex, head.sprite);
        }

        [Fact]
        public void PartSpriteAndOrderActionsChangeOnlyTheListedParts()
        {
            Build();
            var bodyTex = new Texture2D(4, 4);
            var sprite = AddActionFsm<NewController2dChangePartSprite>(hero, out PlayMakerFSM fsm);
            // Parts and sprites pair by index. The null entry for Head leaves Head's texture as it
            // was.
            sprite.part = new[] { body, head };
            sprite.sprite = new Texture[] { bodyTex, null };
            sprite.isEveryFrame = true;
            sprite.resetOnExit = true;
            var order = fsm.AddState("Order").AddAction<NewController2dChangePartOrder>();
            order.part = new[] { back, head };
            order.order = new[] { 5, -3 };
            Step();
            Assert.Same(bodyTex, Block(body).GetTexture("_MainTex"));
            Assert.Same(headTex, head.sprite);
            // Leaving with resetOnExit set restores Body's original sprite, which was none because
            // Part sets no sprite. The block texture only clears after the next step.
            fsm.SetState("Order");
            Assert.Null(body.sprite);
            Step();
            Assert.Null(Block(body).GetTexture("_MainTex"));
            // Only the listed parts take new orders: Back gets 5 and Head gets -3, while Body
            // keeps 10.
            Assert.Equal(new[] { 5, 10, -3 }, new[] { Order(back), Order(body), Order(head) });
        }

        [Fact]
        public void ColourAndSpriteActionsSetEveryRenderer()
        {
            Build();
            // Shadow is a child with a plain SpriteRenderer and no CharacterPartRenderer, yet the
            // colour action reaches it too.
            var plain = new GameObject("Shadow");
            plain.transform.SetParent(hero.transform);
            var shadow = plain.AddComponent<SpriteRenderer>();
            var action = AddActionFsm<ChangeCharacterColor>(hero, out _);
            action.color = Color.red;
            var s = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
            AddActionFsm<ChangeSprite>(plain, out _).sprite = s;
            var test = new GameObject("Test");
            test.AddComponent<SpriteRenderer>();
            // A separate object outside the character. With value 0.25, its renderer is expected
            // to turn 0.25 grey per channel, with alpha 1.
            test.AddComponent<Test>().value = 0.25f;
            Step();
            Assert.Equal(Color.red, body.color);
            Assert.Equal(Color.red, Block(head).GetColor("_Color"));
            Assert.Equal(Color.red, shadow.color);
            Assert.Equal(Color.red, head.GetComponent<SpriteRenderer>().color);
            Assert.Same(s, shadow.sprite);
            Assert.Equal(new Color(0.25f, 0.25f, 0.25f), test.GetComponent<SpriteRenderer>().color);
        }
    }
}

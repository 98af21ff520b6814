/*
 * Tests a Talker that shows a speech bubble over a character made of child part renderers. Text
 * fades in, is revealed over time, stays, then fades out, while the head part's drawn texture
 * flips between a normal and a speaking texture. Character builds a two-part character with a
 * CharacterRenderer and Talker and steps once, and Drawn reads the texture the renderer draws. The
 * tests count frames per TalkState, restart and stop a talk, and check markup and a head with no
 * textures.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Clock.Tests.Jobs
{
    public class TalkerTests : SceneTest
    {
        /// <summary>
        /// Two distinct 1×1 textures let Assert.Same tell which head texture is drawn.
        /// </summary>
        static readonly Texture Normal = new Texture2D(1, 1), Speak = new Texture2D(1, 1);

        static Talker Character(out Renderer head)
        {
            var hero = new GameObject("Hero");
            hero.transform.position = new Vector3(3, 1, 0);
            foreach (string name in new[] { "Body", "Head" })
            {
                var part = new GameObject(name);
                part.transform.parent = hero.transform;
                part.AddComponent<SpriteRenderer>();
                part.AddComponent<CharacterPartRenderer>().sprite = Normal;
            }
            var look = hero.AddComponent<CharacterRenderer>();
            // Index 1 picks Head, the second part created. The sorting layer and order set here
            // are later expected on the bubble.
            look.headIndex = 1;
            look.sortingLayerName = "Front";
            look.sortingOrder = 5;
            head = look.partList[1].GetComponent<Renderer>();
            var talker = hero.AddComponent<Talker>();
            talker.normalHead = Normal;
            talker.speakHead = Speak;
            // One step lets the components start before the test talks; the markup test skips it
            // to talk before Start.
            Step();
            return talker;
        }

        /// <summary>
        /// The head swap is seen in _MainTex of the renderer's MaterialPropertyBlock, not in the
        /// sprite field.
        /// </summary>
        static Texture Drawn(Renderer r)
        {
            var block = new MaterialPropertyBlock();
            r.GetPropertyBlock(block);
            return block.GetTexture("_MainTex");
        }

        [Fact]
        public void TalkFadesInShowsAtWordsPerSecondLastsFadesOutWhileTheHeadBlinks()
        {
            var talker = Character(out Renderer head);
            talker.Talk("abcdefghij");
            var frames = new Dictionary<Talker.TalkState, int>();
            var heads = new List<Texture>();
            int n = 0;
            // The 300-step cap stops a talk that never ends from hanging the test. Each step is
            // counted against the state reached after it.
            while (talker.isTalking && n++ < 300)
            {
                Step();
                frames[talker.currentState] = frames.GetValueOrDefault(talker.currentState) + 1;
                if (talker.currentState == Talker.TalkState.Showing)
                    heads.Add(Drawn(head));
            }
            Assert.False(talker.isTalking);
            // At 0.02 s frames these ranges mean about 0.2 s of fade in, 0.5 s to reveal ten
            // characters, 2 s kept and 0.2 s of fade out.
            Assert.InRange(frames[Talker.TalkState.FadeIn], 10, 12);
            Assert.InRange(frames[Talker.TalkState.Showing], 25, 26);
            Assert.InRange(frames[Talker.TalkState.Last], 100, 101);
            Assert.InRange(frames[Talker.TalkState.FadeOut], 11, 12);
            Assert.Equal(0f, talker.talkBubble.alpha);
            Assert.Equal(1f, talker.percent, 4);
            Assert.Equal("abcdefghij", talker.talkBubble.text.text);
            int changes = 0;
            for (int i = 1; i < heads.Count; i++)
                if (heads[i] != heads[i - 1]) changes++;
            // Counting texture changes between consecutive Showing frames checks that the head
            // flips several times while text is revealed.
            Assert.InRange(changes, 4, 6);
            Assert.Contains(Speak, heads);
            Assert.Same(Normal, Drawn(head));
            Assert.Equal("Front", talker.talkBubble.sortingLayerName);
            Assert.Equal(5, talker.talkBubble.sortingOrder);
            // The hero sits at (3, 1, 0), so the bubble is expected 1.2 units above it.
            Assert.Equal(new Vector3(3, 2.2f, 0), talker.talkBubble.transform.position);
        }

        [Fact]
        public void TalkRestartsMidSentenceAndStopTalkHidesAtOnce()
        {
            var talker = Character(out Renderer head);
            talker.Talk("abcdefghij");
            // 20 frames is past the roughly 11-frame fade in, so the first talk is mid Showing
            // when it is replaced.
            Step(20);
            Assert.Equal(Talker.TalkState.Showing, talker.currentState);
            talker.Talk("xy");
            Assert.Equal(Talker.TalkState.FadeIn, talker.currentState);
            Step(5);
            // Five frames into the new fade in nothing of xy is revealed yet: the text holds one
            // U+3000 space per character, and alpha is 0.4.
            Assert.Equal("\u3000\u3000", talker.talkBubble.text.text);
            Assert.Equal(0.4f, talker.talkBubble.alpha, 3);
            Step(8);
            Assert.Same(Speak, Drawn(head));
            talker.StopTalk();
            Step(5);
            Assert.False(talker.isTalking);
            Assert.Equal(0f, talker.talkBubble.text.GetComponent<CanvasRenderer>().GetAlpha());
            Assert.Same(Normal, Drawn(head));
            // A bubble without its Text shows nothing.
            talker.talkBubble.text = null;
            // This step passes only if an update with a null Text throws nothing.
            Step();
        }

        [Fact]
        public void TalkBeforeStartShowsAllItsMarkupAndAHeadWithoutTexturesKeepsItsSprite()
        {
            var hero = new GameObject("Hero");
            var head = new GameObject("Head");
            head.transform.parent = hero.transform;
            head.AddComponent<SpriteRenderer>();
            head.AddComponent<CharacterPartRenderer>().sprite = Normal;
            hero.AddComponent<CharacterRenderer>().headIndex = 0;
            var talker = hero.AddComponent<Talker>();
            // Talking before any step means before Start. The markup is expected whole rather than
            // revealed tag by tag, and with no normalHead or speakHead set, the head keeps its
            // sprite's texture.
            talker.Talk("<b>hi</b>");
            Step(20);
            // 20 frames are enough for this two-character text to reach Last.
            Assert.Equal(Talker.TalkState.Last, talker.currentState);
            Assert.Equal("<b>hi</b>", talker.talkBubble.text.text);
            Assert.Same(Normal, Drawn(head.GetComponent<Renderer>()));
        }
    }
}

/*
 * Tests NPCAudio and NPCStopAudio on an NPC with a CounterObject. The audio action sets up an
 * AudioSource from its fields and seeks the clip from the counter phase's position in the Sing
 * state, after a 1 s blank. The stop action either pauses, keeping the play position, or stops and
 * rewinds. The tests set the phase percent directly and step the scene to see whether the source
 * plays and where.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Clock.Actions;
using Xunit;

namespace Clock.Tests.Jobs
{
    public class NPCAudioTests : SceneTest
    {
        // An NPC whose counter phase "P" runs Intro (2 s) then Sing (4 s); the FSM starts in Sing.
        static CounterObject Singer(float clipSeconds, out NPCAudio audio, out PlayMakerFSM fsm)
        {
            var npc = new GameObject("Npc");
            var counter = npc.AddComponent<CounterObject>();
            fsm = npc.GetComponent<PlayMakerFSM>();
            counter.fsmName = fsm.FsmName = "FSM";
            audio = fsm.AddState("Sing").AddAction<NPCAudio>();
            // At 1000 samples a second the sample count is the clip length in seconds times 1000.
            audio.audioClip = AudioClip.Create("song", (int)(clipSeconds * 1000), 1, 1000, false);
            audio.preBlankTime = 1f;
            fsm.AddState("Intro");
            // Pause names the Sing clip and keeps the default stop type, while Stop uses
            // StopType.Stop.
            fsm.AddState("Pause").AddAction<NPCStopAudio>().audioClip = audio.audioClip;
            fsm.AddState("Stop").AddAction<NPCStopAudio>().type = NPCStopAudio.StopType.Stop;
            counter.prestoreData = new[] { new CounterPhase { name = "P", stateNames = new[] { "Intro", "Sing" },
                reverseStateNames = new[] { "", "" }, statePeriods = new[] { 2f, 4f } } };
            counter.AddPhase("P");
            return counter;
        }

        /// <summary>
        /// The percent covers the 2 s Intro plus that fraction of the 4 s Sing, over the 6 s phase;
        /// 0.5 gives (2 + 2) / 6 = 0.667.
        /// </summary>
        static void SetSingPercent(CounterObject c, float statePercent) { c.topPhase.percent = (2f + 4f * statePercent) / 6f; }

        [Fact]
        public void AudioIsSetPositionedByTheStatePercentPlayedThenPausedOrStopped()
        {
            var counter = Singer(4f, out NPCAudio audio, out PlayMakerFSM fsm);
            audio.isLoop = true;
            audio.volume = 0.5f;
            audio.spatialBlend = 0.8f;
            audio.speed = 1.5f;
            SetSingPercent(counter, 0.5f);
            Step();
            var source = counter.GetComponent<AudioSource>();
            Assert.Same(audio.audioClip.Value, source.clip);
            Assert.True(source.loop);
            Assert.Equal(0.5f, source.volume);
            Assert.Equal(0.8f, source.spatialBlend);
            Assert.Equal(1.5f, source.pitch);
            Assert.True(source.isPlaying);
            // With the clip as long as the 4 s Sing state, half of Sing is 2 s, which is 1 s into
            // the clip after the blank; one step of play at pitch 1.5 adds the rest.
            Assert.Equal(1.03f, source.time, 4);
            fsm.SetState("Pause");
            Step(5);
            Assert.False(source.isPlaying);
            Assert.Equal(1.03f, source.time, 4);
            audio.speed = 1f;
            SetSingPercent(counter, 0.625f);
            fsm.SetState("Sing");
            Step(1, 0.025f);   // back from the pause: seeks to the phase position and plays on from it
            // 0.625 of Sing is 2.5 s, which is 1.5 s into the clip, and one 0.025 s step at pitch
            // 1 gives 1.525.
            Assert.Equal(1.525f, source.time, 4);
            fsm.SetState("Stop");
            // Stop rewinds at once, and playing again adds no second AudioSource.
            Assert.Equal(0f, source.time);
            fsm.SetState("Sing");
            Step();
            Assert.True(source.isPlaying);
            Assert.Single(counter.GetComponents<AudioSource>());
        }

        [Fact]
        public void PlaysOnlyWhileThePhaseTimeLiesInsideTheClip()
        {
            var counter = Singer(2f, out NPCAudio audio, out PlayMakerFSM fsm);
            // This early in Sing the clip has not yet started after the blank, so nothing plays.
            SetSingPercent(counter, 0.1f);
            Step(3);
            var source = counter.GetComponent<AudioSource>();
            Assert.False(source.isPlaying);
            SetSingPercent(counter, 0.5f);
            Step();
            Assert.True(source.isPlaying);
            Assert.Equal(0.02f, source.time, 4);
            SetSingPercent(counter, 0.9f);
            // The source is not looping, so it stops once the clip runs out.
            Step(110);
            Assert.False(source.isPlaying);
        }
    }
}

/*
 * Tests the scene-wide music player, a MusicPlayer holding two silent clips that is driven
 * directly or through the MusicPlay, MusicStop and MusicChangeParameter FSM actions, with its
 * AudioSource checked after each step. The actions reach the player only through the static
 * MusicPlayer.instance, so each test starts and ends with it cleared. A second player made after a
 * level load has to give way to the first one, which keeps playing.
 */
using System;
using UnityEngine;
using HutongGames.PlayMaker;
using Clock.Actions;
using Clock.Action;
using Xunit;

namespace Clock.Tests.Jobs
{
    public class MusicTests : SceneTest, IDisposable
    {
        /// <summary>
        /// Cleared before each test so that a player left by an earlier test is not taken as the
        /// surviving instance.
        /// </summary>
        public MusicTests() { MusicPlayer.instance = null; }

        void IDisposable.Dispose()
        {
            MusicPlayer.instance = null;
            Dispose();
        }

        static MusicPlayer NewPlayer()
        {
            var player = new GameObject("Music").AddComponent<MusicPlayer>();
            // 441000 samples at 44100 Hz make each clip ten seconds long, long enough that its
            // play time keeps growing over the steps below.
            player.clips = new[] { AudioClip.Create("Theme", 441000, 1, 44100, false), AudioClip.Create("Boss", 441000, 1, 44100, false) };
            return player;
        }

        /// <summary>
        /// Runs one action of type T: it is built, configured by the caller, placed as the only
        /// state of a fresh FSM object and given one step. Each call leaves one more FSM object in
        /// the scene.
        /// </summary>
        static void Run<T>(System.Action<T> set) where T : FsmStateAction, new()
        {
            var action = FsmState.NewAction<T>();
            set(action);
            new GameObject("Fsm").AddComponent<PlayMakerFSM>().AddState("State", action);
            Step();
        }

        [Fact]
        public void OnePlayerSurvivesLoadsAndPlaysStopsAndChangesPitch()
        {
            MusicPlayer player = NewPlayer();
            AudioSource source = player.GetComponent<AudioSource>();
            Step();
            Run<MusicPlay>(a => a.musicName = "Theme");
            Assert.Equal("Theme", source.clip.name);
            Assert.True(source.isPlaying);

            EngineLoop.LoadLevel("Level2", 1);
            MusicPlayer second = NewPlayer();
            Step();
            // The second player, made after the level load, is gone by the next step, while the
            // first survives and is still the instance.
            Assert.False(second);
            Assert.True(player);
            Assert.Same(player, MusicPlayer.instance);
            Assert.True(source.isPlaying);

            Run<MusicChangeParameter>(a => a.pitch = 1.5f);
            Assert.Equal(1.5f, source.pitch);
            Run<MusicStop>(a => { });
            Assert.False(source.isPlaying);
            Run<MusicPlay>(a => a.musicName = "Theme");
            Assert.True(source.isPlaying);
        }

        [Fact]
        public void SameNameKeepsPlayingUnknownNameChangesNothing()
        {
            MusicPlayer player = NewPlayer();
            AudioSource source = player.GetComponent<AudioSource>();
            Step();
            player.Play("Theme");
            // Ten steps of 0.1 give about a second of play, so a restart would show up as a
            // smaller time.
            Step(10, 0.1f);
            float time = source.time;
            Assert.True(time > 0.9f);
            // Asking again for the clip already playing leaves it running: the time keeps growing
            // instead of going back to zero.
            Run<MusicPlay>(a => a.musicName = "Theme");
            Assert.True(source.time > time);
            Run<MusicPlay>(a => a.musicName = "Nope");
            Assert.Equal("Theme", source.clip.name);
            Assert.True(source.isPlaying);
            Run<MusicPlay>(a => a.musicName = "Boss");
            Assert.Equal("Boss", source.clip.name);
            // Switching to the other clip starts it over, so its time is below the Theme time read
            // earlier.
            Assert.True(source.time < time);

            // With no parameter set the pitch stays at its default of 1.
            Run<MusicChangeParameter>(a => { });
            Assert.Equal(1f, source.pitch);
            // The actions find the player only through the static instance, so once it is cleared
            // MusicStop leaves the source playing.
            MusicPlayer.instance = null;
            Run<MusicStop>(a => { });
            Assert.True(source.isPlaying);
        }
    }
}

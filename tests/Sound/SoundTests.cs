/*
 * These tests play music, speech, footsteps and a video in the running game, and detect sound by
 * scanning the scene for a playing AudioSource whose clip has a given name. Tests that need
 * chapter assets call LoadChapter first. The sequence tests start an episode and stop back to the
 * main menu. The constructor waits for the main menu, so each test begins from there in the shared
 * "Game" run.
 */
using System.Collections.Generic;
using System.Linq;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Tests.Gui;
using GalsaNia.Tests.Support;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Audio;
using GalsaNia.UnityPlugins.Game.Behaviours.Audio;
using UnityEngine;
using Xunit;

namespace GalsaNia.Tests.Sound
{
    [Collection("Game")]
    public class SoundTests
    {
        private readonly GameRun _game;

        public SoundTests(GameRun game)
        {
            _game = game;
            _game.UntilMainMenu();
        }

        /// <summary>
        /// This returns the first playing source whose clip name matches, or null when there is
        /// none. Any source with that clip name counts, whoever created it.
        /// </summary>
        private static AudioSource Playing(string clip)
        {
            return Object.FindObjectsOfType<AudioSource>().FirstOrDefault(s => s.clip != null && s.clip.name == clip && s.isPlaying);
        }

        private void LoadChapter()
        {
            _game.LoadChapter();
            // As StartChapterAsync does once the chapter is loaded.
            _game.Application.ResourceManager.SetChapter("episode_1", "chapter_1");
        }

        [Fact]
        public void TheMainThemePlaysInTheMainMenuAndFollowsTheMusicVolumeSetting()
        {
            _game.StepUntil(() => Playing("main_theme") != null);
            AudioSource music = Playing("main_theme");

            var config = _game.Application.Config;
            float old = config.Data.MusicVolume;
            // As the settings menu applies its spinners.
            config.Data.MusicVolume = old > 0.5f ? 0.2f : 0.8f;
            config.ApplyChanges(true);
            float expected = config.Data.MusicVolume * SoundManager.MUSIC_VOLUME_MOD;
            // The volume is polled until it is within 0.001 of the setting times MUSIC_VOLUME_MOD,
            // rather than read once.
            _game.StepUntil(() => Mathf.Abs(music.volume - expected) < 0.001f, 10);

            // The old setting is put back, so later tests in the shared run see the original
            // volume.
            config.Data.MusicVolume = old;
            config.ApplyChanges(true);
        }

        [Fact]
        public void MusicAskedForWhileNothingPlaysFollowsTheQueue()
        {
            var sounds = _game.Application.SoundManager;
            // Music stops with a zero fade, and the test waits until no main theme plays, so both
            // requests meet an empty player.
            sounds.StopAllMusic(0f);
            _game.StepUntil(() => Playing("main_theme") == null, 10);

            // Nothing plays and the first item is still queued: the second waits behind it.
            sounds.PlayMusic("main_theme", 1, 1f, 0f, false);
            sounds.PlayMusic("main_theme", 1, 1f, 0f, true);
            for (int i = 0; i < 30; i++)
            {
                FrameLoop.Step();
            }

            // Only the presence of a playing main theme is checked after the 30 frames.
            AudioSource music = Playing("main_theme");
            Assert.NotNull(music);
        }

        [Fact]
        public void ASpeechLinePlaysItsRecordingAndReportsSuccess()
        {
            LoadChapter();
            var text = (SpokenTextAsset)PoolManager.Instance.GetAssetById("spk_hello");
            var sounds = _game.Application.SoundManager;
            // The speech player gets a fresh source from the sound manager and is not attached to
            // any character.
            var player = new CharacterSpeechPlayer(sounds.CreateAudioSource(), sounds, _game.Application.ResourceManager);
            var results = new List<ApplicationActionResult>();
            bool heard = false;

            // The first line's callback starts the next one, as a dialog's chained lines do.
            player.PlaySpeech(text, 0f, false, r =>
            {
                results.Add(r);
                player.PlaySpeech(text, 0f, false, next => results.Add(next));
            });
            _game.StepUntil(() =>
            {
                // This player is advanced by hand here. The wait ends once both chained lines have
                // reported a result.
                player.Update();
                heard |= Playing("spk_hello") != null;
                return results.Count > 1;
            }, 10);

            Assert.True(heard);
            Assert.Equal(new[] { ApplicationActionResult.Success, ApplicationActionResult.Success }, results);
            // Once the second line has reported, nothing is still speaking.
            Assert.False(player.IsSpeaking());
        }

        [Fact]
        public void AFootstepPlaysOnAGroundLayer()
        {
            GameObject ground = new GameObject("ground");
            // The box is 1 m tall and centred at -0.5, so its top is at 0 and the feet at 0.02
            // stand just above it.
            ground.AddComponent<BoxCollider>().size = new Vector3(10, 1, 10);
            ground.transform.position = new Vector3(0, -0.5f, 0);
            ground.AddComponent<StepSoundGroundSource>().type = "stone";

            GameObject walker = new GameObject("walker");
            GameObject left = new GameObject("left");
            GameObject right = new GameObject("right");
            left.transform.parent = walker.transform;
            right.transform.parent = walker.transform;
            left.transform.position = right.transform.position = new Vector3(0, 0.02f, 0);
            StepSoundSet set = ScriptableObject.CreateInstance<StepSoundSet>();
            AudioClip step = Resources.Load<AudioClip>("Sounds/Steps/step_stone");
            set.leftSounds = new List<AudioClip> { step };
            set.rightSounds = new List<AudioClip> { step };
            StepSoundController steps = walker.AddComponent<StepSoundController>();
            steps.pitch = 1f;
            steps.LeftFoot = left;
            steps.RightFoot = right;
            steps.groundTypes = new List<StepSoundController.GroundTypeSet> { new StepSoundController.GroundTypeSet { groundType = "stone#default", sounds = set } };
            steps.SetComponent(_game.Application.SoundManager);

            // The foot lifts, then comes down on the ground.
            left.transform.position = new Vector3(0, 0.2f, 0);
            for (int i = 0; i < 15; i++)
            {
                FrameLoop.Step();
            }
            // While the foot is raised to 0.2 m, no step sound plays.
            Assert.Null(Playing("step_stone"));
            left.transform.position = new Vector3(0, 0.02f, 0);
            FrameLoop.Step();

            AudioSource played = Playing("step_stone");
            Assert.NotNull(played);
            // The step's source hangs under the foot that landed.
            Assert.Same(left.transform, played.transform.parent);
            // The objects are destroyed so they do not remain in the shared scene for other tests.
            Object.Destroy(walker);
            Object.Destroy(ground);
        }

        [Fact]
        public void AVideoActionPlaysItsAudioAndSubtitlesAndCompletes()
        {
            LoadChapter();
            // A separate context is used, and its sequence player is updated by hand with the
            // frame time in milliseconds: a deltaTime of 0.016 gives 16.
            var context = new UnityGameContext(_game.Application);
            ActionSequence seq = _game.Sequence("<sequence id='seq_video'><action type='Video' videoid='vid_intro'/></sequence>");
            bool heard = false;
            string subtitle = null;
            var subtitles = GuiSteps.Field<GalsaNia.UnityPlugins.Game.Media.SubtitlePlayer>(_game.Application.VideoPlayer, "_subtitle");

            context.SequencePlayer.PlaySequence(seq);
            _game.StepUntil(() =>
            {
                FrameLoop.Step();
                context.SequencePlayer.Update((int)(1000 * Time.deltaTime));
                heard |= Playing("vid_intro") != null;
                // The ?? keeps the first subtitle seen, so later lines or a cleared subtitle do
                // not overwrite it.
                subtitle = subtitle ?? subtitles.Current;
                return !context.SequencePlayer.IsActive;
            }, 10);

            Assert.True(heard);
            Assert.Equal("vid_intro_line1", subtitle);
        }

        /// <summary>
        /// On the main channel the line shows "Hello." as its subtitle; on channel 1 no subtitle
        /// appears.
        /// </summary>
        [Theory]
        [InlineData(ActionSequencePlayer.MainChannel, "Hello.")]
        [InlineData(1, null)]
        public void ASequencesSpeechLinePlaysWithItsSubtitleAndCompletes(int channel, string expectedSubtitle)
        {
            var app = _game.Application;
            app.StartEpisode("episode_1");
            _game.StepUntil(() => app.ApplicationState == ApplicationState.Ingame);
            ActionSequence seq = _game.Sequence("<sequence id='seq_speak'><action type='Speach' text='spk_hello'/></sequence>");
            var labels = GuiSteps.Field<Dictionary<string, GalsaNia.UnityPlugins.Game.GUI.BorderedLabel>>(app.InGameViewManager.SpokenTextView, "_spokenTexts");
            bool heard = false;
            string subtitle = null;
            float volume = 0f;

            // A background sequence's line (any channel but the main one) shows no subtitle and is
            // faded by the global fade alone: full once the 1 s fade into Ingame is over, as no
            // foreground line damps it.
            float ingame = Time.realtimeSinceStartup;
            // Waiting 1.5 s of real time leaves a margin past the 1 s fade.
            _game.StepUntil(() => Time.realtimeSinceStartup > ingame + 1.5f);
            app.GameContext.SequencePlayer.PlaySequence(seq, channel);
            _game.StepUntil(() =>
            {
                AudioSource speech = Playing("spk_hello");
                heard |= speech != null;
                // The last volume seen is kept, since the source has stopped when the wait ends.
                volume = speech != null ? speech.volume : volume;
                subtitle = subtitle ?? (labels.ContainsKey("spk_hello") ? labels["spk_hello"].Text : null);
                return !app.GameContext.SequencePlayer.PlayingSequences.Any();
            }, 10);

            Assert.True(heard);
            // Three decimal places are compared against the speech setting times
            // SPEECH_VOLUME_MOD.
            Assert.Equal(app.Config.Data.SpeachVolume * SoundManager.SPEECH_VOLUME_MOD, volume, 3);
            Assert.Equal(expectedSubtitle, subtitle);
            // In both cases, no spoken-text label remains once the sequence is over.
            Assert.Empty(labels);
            _game.StopToMainMenu();
        }
    }
}

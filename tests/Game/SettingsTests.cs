using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Xml;
using GalsaNia.Tests.Gui;
using GalsaNia.Tests.Support;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.Behaviours.Audio;
using Xunit;

namespace GalsaNia.Tests.Game
{
    [Collection("Game")]
    public class SettingsTests
    {
        private readonly GameRun _game;

        public SettingsTests(GameRun game)
        {
            _game = game;
            GuiSteps.ToMainMenu(_game);
        }

        private static string StoredMusicVolume(string save)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(File.ReadAllText(save));
            return doc.SelectSingleNode("savedata/config/@vm").Value;
        }

        private void Stick(int stepsDown)
        {
            for (int i = 0; i < stepsDown; i++)
            {
                GuiSteps.Stick(_game, 0f, -1f);
            }
        }

        /// <summary>
        /// The host's player started a second time on the same save folder.
        /// </summary>
        private static string RunPlayer(string user)
        {
            string player = Path.Combine(Repository.Root, "stubs", "Player", "bin", "Debug", "net10.0", "Player.dll");
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet");
            foreach (string arg in new[] { player, "--data", Repository.Data, "--user", user, "--mode", "Splash", "--no-logic", "--frames", "120" })
            {
                start.ArgumentList.Add(arg);
            }
            start.RedirectStandardOutput = true;
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                return output;
            }
        }

        [Fact]
        public void TheMusicVolumeSetOnTheSettingsPageIsStoredAndReadBackAtTheNextStart()
        {
            var config = _game.Application.Config;
            float old = config.Data.MusicVolume;
            string save = Path.Combine(UnityEngine.Application.persistentDataPath, "BouT2_Save.bin");
            // Settings is the main menu's last entry. Its page opens on the speech volume, two
            // steps above the music volume, which accept turns on; Apply is two steps below.
            Stick(3);
            _game.Press(GuiSteps.Accept);
            // The page turn is the book's own sound, heard although the menu fades the effects.
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<PlayAndDestroy>(), s => s.audio.volume > 0f);
            Stick(2);
            _game.Press(GuiSteps.Accept);
            Stick(2);
            _game.Press(GuiSteps.Accept);
            Assert.NotEqual(old, config.Data.MusicVolume);
            string stored = config.Data.MusicVolume.ToString(CultureInfo.InvariantCulture);
            _game.StepUntil(() => File.Exists(save) && StoredMusicVolume(save) == stored, 10);

            // The next start reads the file after its config took the defaults and applies what
            // it read to its components: the sound manager reports the music volume it gets.
            string output = RunPlayer(UnityEngine.Application.persistentDataPath);
            int read = output.IndexOf("[WIIU] Read Data");
            Assert.True(read >= 0, output);
            Assert.True(output.IndexOf("new config: " + config.Data.MusicVolume, read) > read, output);
            Assert.Equal(stored, StoredMusicVolume(save));

            config.Data.MusicVolume = old;
            config.ApplyChanges(true);
            _game.StepUntil(() => StoredMusicVolume(save) == old.ToString(CultureInfo.InvariantCulture), 10);
        }
    }
}

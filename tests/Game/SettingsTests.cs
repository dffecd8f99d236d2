using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Xml;
using GalsaNia.Tests.Support;
using GalsaNia.UnityPlugins.Game;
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
            _game.UntilMainMenu();
        }

        private static string StoredMusicVolume(string save)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(File.ReadAllText(save));
            return doc.SelectSingleNode("savedata/config/@vm").Value;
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
        public void AStoredSettingIsReadBackAndAppliedAtTheNextStart()
        {
            var config = _game.Application.Config;
            float old = config.Data.MusicVolume;
            string save = Path.Combine(UnityEngine.Application.persistentDataPath, "BouT2_Save.bin");
            // As the settings menu applies its spinners.
            config.Data.MusicVolume = old == 0.4f ? 0.6f : 0.4f;
            string stored = config.Data.MusicVolume.ToString(CultureInfo.InvariantCulture);
            config.ApplyChanges(true);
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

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
            string output = PlayerProcess.Run("--data", Repository.Data, "--user", UnityEngine.Application.persistentDataPath, "--mode", "Splash", "--no-logic", "--frames", "120");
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

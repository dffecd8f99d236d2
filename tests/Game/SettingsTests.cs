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
            string output = PlayerProcess.Run("--data", Repository.Data, "--user", UnityEngine.Application.persistentDataPath, "--mode", "Splash", "--no-logic", "--frames", "120");
            int read = output.IndexOf("[WIIU] Read Data");
            Assert.True(read >= 0, output);
            Assert.True(output.IndexOf("new config: " + config.Data.MusicVolume, read) > read, output);
            Assert.Equal(stored, StoredMusicVolume(save));

            config.Data.MusicVolume = old;
            config.ApplyChanges(true);
            _game.StepUntil(() => StoredMusicVolume(save) == old.ToString(CultureInfo.InvariantCulture), 10);
        }

        [Fact]
        public void AnEditAfterARevertIsRevertedAgain()
        {
            var config = _game.Application.Config;
            float old = config.Data.MusicVolume;
            config.RevertChanges();
            config.Data.MusicVolume = old > 0.5f ? 0.2f : 0.8f;
            config.RevertChanges();
            Assert.Equal(old, config.Data.MusicVolume);
        }
    }
}

/*
 * Four text and asset formats are checked directly on the running application: GUI markup, glyph
 * meshes, the simple HTML reader and the TXA atlas reader. Each test builds its input inline and
 * destroys any GUI elements it created.
 */
using System.IO;
using System.Linq;
using GalsaNia.Tests.Support;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Html;
using GalsaNia.UnityPlugins.Game.GUI.Markup;
using GalsaNia.UnityPlugins.Game.Image;
using UnityEngine;
using Xunit;

namespace GalsaNia.Tests.Gui
{
    [Collection("Game")]
    public class TextFormatTests
    {
        private readonly GameRun _game;

        public TextFormatTests(GameRun game)
        {
            _game = game;
            GuiSteps.ToMainMenu(_game);
        }

        [Fact]
        public void MarkupBuildsAGroupOfLabels()
        {
            var app = _game.Application;
            var parser = new GuiMarkupParser(app.GuiElementFactory, app.GuiSystem, app.InGameViewManager.OnScreenTextView);
            // Whitespace around the markup still counts as markup.
            Assert.True(parser.IsMarkup(" <group/> "));
            var group = (Container)parser.CreateFromMarkup("<group name='g'><label name='a'>Hi</label><label name='b'>There</label></group>");
            Assert.Equal(new[] { "Hi", "There" }, group.Children.Cast<Label>().Select(l => l.Text).ToArray());
            // A child's name is its parent's path plus its own, so b under g ends in "/g/b".
            Assert.EndsWith("/g/b", group.Children.Last().Name);
            app.GuiElementFactory.Destroy(group, true);
        }

        [Fact]
        public void LabelTextBuildsFourVerticesAGlyph()
        {
            var app = _game.Application;
            // The label is created under the safe frame so it has a parent in the GUI tree.
            var label = app.GuiElementFactory.Create<Label>("Test/Label", app.GuiSystem.SafeFrame);
            label.Text = "abc";
            GlyphMesh mesh = GuiSteps.Field<GlyphMesh>(label, "_glyphMesh");
            // Three glyphs give 12 vertices, four for each glyph.
            Assert.Equal(12, mesh.Mesh.vertexCount);
            // Leading whitespace is trimmed.
            label.Text = "  ab";
            // "  ab" gives 8 vertices: the two leading spaces add none and two glyphs add four
            // each.
            Assert.Equal(8, mesh.Mesh.vertexCount);

            app.GuiElementFactory.Destroy(label);
        }

        [Fact]
        public void SimpleHtmlReadsHeadlinesParagraphsAndImages()
        {
            var doc = new SimpleHtmlDocument();
            doc.load("<h1>Title</h1>\n<p class=\"x\">Some text.</p><img src=\"pic\" />");
            var nodes = doc.Children.ToArray();
            // The newline between h1 and p adds no node, so the document has exactly three
            // children.
            Assert.Equal(3, nodes.Length);
            Assert.IsType<Headline>(nodes[0]);
            Assert.Equal("Title", nodes[0].Value);
            Assert.Equal("Some text.", nodes[1].Value);
            Assert.Equal("x", nodes[1].Attributes["class"]);
            Assert.Equal("pic", nodes[2].Attributes["src"]);
            // A self-closing slash right after the last attribute.
            var image = new SimpleHtmlDocument();
            image.load("<img src=\"pic\"/>");
            Assert.Equal("pic", image.Children.Single().Attributes["src"]);
        }

        [Fact]
        public void ATxaAtlasNamesItsRegions()
        {
            var bytes = new MemoryStream();
            var w = new BinaryWriter(bytes);
            // BinaryWriter writes each value as a little-endian 32-bit int, forming the atlas
            // header.
            foreach (int v in new[] { 64, 32, 2, 0, 0, 32, 32, 32, 0, 32, 16 }) w.Write(v);
            // The region names follow as single ASCII bytes, each ended by a zero.
            w.Write("one\0two\0".ToCharArray());
            for (int i = 0; i < 8; i++) w.Write(0);
            // The reader gets a texture sized 64 by 32 and the bytes built above.
            var atlas = new ImageAtlas(new Texture2D(64, 32), bytes.ToArray());
            Assert.Equal(2, atlas.Count);
            // The second region is found by its name, and its source rect is read from the header.
            Assert.Equal(new Rect(32, 0, 32, 16), atlas.GetSourceRect("two"));
            // The sprite for "two" has the same height as its rect, 16.
            Assert.Equal(16, atlas.GetByName("two").height);
        }
    }
}

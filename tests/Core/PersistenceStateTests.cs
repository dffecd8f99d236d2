/*
 * Checks that PersistenceState keeps its values in the XML element it wraps: one instance writes
 * typed and untyped entries, a second instance over the same element reads them back, and a clear
 * made through the second is seen by the first.
 */
using System.Xml;
using GalsaNia.Game.Core.Game;
using Xunit;

namespace GalsaNia.Tests.Core
{
    public class PersistenceStateTests
    {
        [Fact]
        public void ValuesWrittenAreReadBackFromTheSameNode()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement node = doc.CreateElement("persistence");
            doc.AppendChild(node);

            PersistenceState state = new PersistenceState(node);
            state.SetData("visualState", "value", "open");
            state.SetData<bool>("subObjects", "lamp", true);
            state.SetData<float>("door", "angle", 90f);

            // A fresh instance over the same node, so every read below can only come from the
            // element itself.
            PersistenceState reread = new PersistenceState(node);
            Assert.Equal("open", reread.GetData("visualState"));
            Assert.True(reread.GetData<bool>("subObjects", "lamp", false));
            Assert.Equal(90f, reread.GetData<float>("door", "angle"));
            Assert.Null(reread.GetData("missing"));
            Assert.Equal("default", reread.GetData("visualState", "other", "default"));

            reread.ClearData("visualState");
            Assert.False(state.HasData("visualState"));
        }
    }
}

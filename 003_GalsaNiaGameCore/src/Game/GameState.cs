using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using GalsaNia.Game.Core.Assets;

namespace GalsaNia.Game.Core.Game
{
    /// <summary>
    /// The state of one game: what is saved and loaded, kept in one "gamestate" document with the
    /// sections currentscene, currentcharacter, global, items, characters, party, persistence,
    /// delayedevents, onscreentexts, questlog and achievements.
    /// </summary>
    public class GameState
    {
        private readonly XmlDocument _doc;
        private readonly object _dataBinding;
        private GlobalState _globalState;

        private GameState(XmlDocument doc, object dataBinding)
        {
            _doc = doc;
            _dataBinding = dataBinding;
        }

        /// <summary>
        /// A state of its own, copied from a game state document or its root element (a chapter's
        /// gamestate.xml, a savegame's gamestate element); null gives an empty state.
        /// </summary>
        public static GameState Create(XmlNode node, object dataBinding)
        {
            XmlDocument source = node as XmlDocument;
            XmlElement root = source != null ? source.DocumentElement : node as XmlElement;
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(root != null ? doc.ImportNode(root, true) : doc.CreateElement("gamestate"));
            return new GameState(doc, dataBinding);
        }

        /// <summary>
        /// A copy of the given state, bound to the given data binding.
        /// </summary>
        public static GameState Create(GameState state, object dataBinding)
        {
            return Create(state._doc, dataBinding);
        }

        public string GetCurrentSceneId()
        {
            return GetValue("currentscene", "sceneid");
        }

        public void SetCurrentSceneId(string sceneId)
        {
            GetSection("currentscene").SetAttribute("sceneid", sceneId);
        }

        public string GetCurrentShot()
        {
            return GetValue("currentscene", "shot");
        }

        public void SetCurrentShot(string shot)
        {
            GetSection("currentscene").SetAttribute("shot", shot);
        }

        /// <summary>
        /// Null when the state names no current character.
        /// </summary>
        public XmlElement GetCurrentCharacterNode()
        {
            return _doc.DocumentElement.SelectSingleNode("currentcharacter") as XmlElement;
        }

        public string GetCurrentCharacterId()
        {
            return GetValue("currentcharacter", "id");
        }

        public void SetCurrentCharacterId(string characterId)
        {
            GetSection("currentcharacter").SetAttribute("id", characterId);
        }

        public GlobalState GetGlobalState()
        {
            if (_globalState == null)
            {
                _globalState = new GlobalState(GetSection("global"));
            }
            return _globalState;
        }

        /// <summary>
        /// Takes over a copy of the given state and returns it.
        /// </summary>
        public GlobalState ImportGlobalState(GlobalState state)
        {
            XmlElement global = _doc.CreateElement("global");
            foreach (XmlNode child in state.Node.ChildNodes)
            {
                global.AppendChild(_doc.ImportNode(child, true));
            }
            _doc.DocumentElement.ReplaceChild(global, GetSection("global"));
            _globalState = new GlobalState(global);
            return _globalState;
        }

        public ItemState GetItemState(string itemId)
        {
            return new ItemState(GetEntry(GetSection("items"), "item", itemId));
        }

        public CharacterState GetCharacterState(string characterId)
        {
            return new CharacterState(GetEntry(GetSection("characters"), "character", characterId));
        }

        /// <summary>
        /// The stored values of one asset's scene object; created empty on first use.
        /// </summary>
        public PersistenceState GetPersistenceState(string assetId)
        {
            return new PersistenceState(GetEntry(GetSection("persistence"), "state", assetId));
        }

        public IEnumerable<PersistentOnScreenText> GetPersistentOnScreenTexts()
        {
            List<PersistentOnScreenText> texts = new List<PersistentOnScreenText>();
            foreach (XmlElement e in GetSection("onscreentexts").SelectNodes("text"))
            {
                PersistentOnScreenText text;
                text.assetId = e.GetAttribute("id");
                text.x = ParseFloat(e.GetAttribute("x"));
                text.y = ParseFloat(e.GetAttribute("y"));
                texts.Add(text);
            }
            return texts;
        }

        /// <summary>
        /// Adding a text again moves it.
        /// </summary>
        public void AddPersistentOnScreenText(string assetId, float x, float y)
        {
            XmlElement e = GetEntry(GetSection("onscreentexts"), "text", assetId);
            e.SetAttribute("x", FormatFloat(x));
            e.SetAttribute("y", FormatFloat(y));
        }

        public void RemovePersistentOnScreenText(string assetId)
        {
            RemoveEntry(GetSection("onscreentexts"), "text", assetId);
        }

        /// <summary>
        /// Keeps an event for the receiver's logic until delay seconds of play have passed.
        /// </summary>
        public void AddDelayedEvent(string receiverId, string eventstring, string eventdata, float delay)
        {
            XmlElement e = _doc.CreateElement("event");
            e.SetAttribute("receiver", receiverId);
            e.SetAttribute("event", eventstring);
            e.SetAttribute("data", eventdata ?? "");
            e.SetAttribute("delay", FormatFloat(delay));
            GetSection("delayedevents").AppendChild(e);
        }

        /// <summary>
        /// Counts the delays down by the elapsed seconds; events that are due leave the state and
        /// are added to dueEvents, in the order they were added.
        /// </summary>
        public void UpdateDelayedEvents(float elapsed, List<DelayedEvent> dueEvents)
        {
            XmlElement section = GetSection("delayedevents");
            foreach (XmlElement e in NodesOf(section, "event"))
            {
                float delay = ParseFloat(e.GetAttribute("delay")) - elapsed;
                if (delay <= 0)
                {
                    section.RemoveChild(e);
                    dueEvents.Add(new DelayedEvent(e.GetAttribute("receiver"), e.GetAttribute("event"), e.GetAttribute("data")));
                }
                else
                {
                    e.SetAttribute("delay", FormatFloat(delay));
                }
            }
        }

        /// <summary>
        /// Hands this state to its data binding, if that binding works on game states.
        /// </summary>
        public void UpdateDataBinding()
        {
            IGameStateBinding binding = _dataBinding as IGameStateBinding;
            if (binding != null)
            {
                binding.SetGameState(this);
            }
        }

        public void ClearDataBinding()
        {
            IGameStateBinding binding = _dataBinding as IGameStateBinding;
            if (binding != null)
            {
                binding.ClearGameState();
            }
        }

        /// <summary>
        /// Drops the persistence entries that hold no value, which every scene object leaves
        /// behind once it has asked for its state.
        /// </summary>
        public void CleanUp()
        {
            XmlElement section = GetSection("persistence");
            foreach (XmlElement e in NodesOf(section, "state"))
            {
                if (!e.HasChildNodes)
                {
                    section.RemoveChild(e);
                }
            }
        }

        /// <summary>
        /// A copy of the whole state document.
        /// </summary>
        public XmlDocument Export()
        {
            return (XmlDocument)_doc.CloneNode(true);
        }

        /// <summary>
        /// The root's child element of that name, created on first use.
        /// </summary>
        internal XmlElement GetSection(string name)
        {
            XmlElement e = _doc.DocumentElement.SelectSingleNode(name) as XmlElement;
            if (e == null)
            {
                e = _doc.CreateElement(name);
                _doc.DocumentElement.AppendChild(e);
            }
            return e;
        }

        /// <summary>
        /// The child element of that name with that id, created on first use.
        /// </summary>
        internal static XmlElement GetEntry(XmlElement parent, string name, string id)
        {
            XmlElement e = FindEntry(parent, name, id);
            if (e == null)
            {
                e = parent.OwnerDocument.CreateElement(name);
                e.SetAttribute("id", id);
                parent.AppendChild(e);
            }
            return e;
        }

        internal static XmlElement FindEntry(XmlElement parent, string name, string id)
        {
            foreach (XmlNode n in NodesOf(parent, name))
            {
                XmlElement e = (XmlElement)n;
                if (e.GetAttribute("id") == id)
                {
                    return e;
                }
            }
            return null;
        }

        internal static void RemoveEntry(XmlElement parent, string name, string id)
        {
            XmlElement e = FindEntry(parent, name, id);
            if (e != null)
            {
                parent.RemoveChild(e);
            }
        }

        /// <summary>
        /// A list of its own, so the caller may remove the elements while going through it.
        /// </summary>
        private static IEnumerable<XmlNode> NodesOf(XmlElement parent, string name)
        {
            List<XmlNode> nodes = new List<XmlNode>();
            foreach (XmlNode n in parent.ChildNodes)
            {
                if (n is XmlElement && n.Name == name)
                {
                    nodes.Add(n);
                }
            }
            return nodes;
        }

        private string GetValue(string section, string attribute)
        {
            XmlElement e = _doc.DocumentElement.SelectSingleNode(section) as XmlElement;
            return e == null ? "" : e.GetAttribute(attribute);
        }

        private static float ParseFloat(string value)
        {
            float result;
            float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
            return result;
        }

        private static string FormatFloat(float value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }
    }
}

using System.Collections.Generic;
using System.Xml;
using GalsaNia.Game.Core.Game;

namespace GalsaNia.Game.Core.Assets
{
    /// <summary>
    /// The notebook of quest notes, kept as categories of pages of notes in the game state's
    /// questlog; a new game takes its categories from the chapter's notebook.xml.
    /// </summary>
    public class QuestSystem : GameComponent
    {
        private XmlElement _node;
        private readonly List<QuestlogNoteCategory> _categories = new List<QuestlogNoteCategory>();

        public QuestSystem(GameContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Reads the questlog of the context's game state.
        /// </summary>
        public void Start(GameContext context)
        {
            _node = context.GameState.GetSection("questlog");
            ReadCategories();
        }

        /// <summary>
        /// Replaces the questlog with the categories of the given notebook; null leaves it as it is.
        /// </summary>
        public void InitDefaultData(XmlDocument notebook)
        {
            if (notebook == null || notebook.DocumentElement == null || _node == null)
            {
                return;
            }
            _node.RemoveAll();
            foreach (XmlNode category in notebook.DocumentElement.SelectNodes("category"))
            {
                _node.AppendChild(_node.OwnerDocument.ImportNode(category, true));
            }
            ReadCategories();
        }

        public void Stop()
        {
            _node = null;
            _categories.Clear();
        }

        /// <summary>
        /// Adds the data to the note (a new note, or more text for one there already) and shows
        /// it; a missing category is created.
        /// </summary>
        public void AddNote(string categoryId, int page, string noteId, string noteData)
        {
            QuestlogNoteCategory category = _categories.Find(c => c.Id == categoryId);
            if (category == null)
            {
                XmlElement e = _node.OwnerDocument.CreateElement("category");
                _node.AppendChild(e);
                category = new QuestlogNoteCategory(e);
                category.Id = categoryId;
                _categories.Add(category);
            }
            category.AddNote(page, noteId, noteData).Show();
        }

        private void ReadCategories()
        {
            _categories.Clear();
            foreach (XmlNode category in _node.SelectNodes("category"))
            {
                _categories.Add(new QuestlogNoteCategory((XmlElement)category));
            }
        }
    }
}

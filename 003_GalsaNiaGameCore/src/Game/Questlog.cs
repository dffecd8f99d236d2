/*
 * Wraps a quest log stored as XML, where a category element holds page elements with integer ids
 * and each page holds note elements. QuestlogNoteCategory builds a SortedDictionary of notes keyed
 * by page in its constructor, so pages always enumerate in ascending order. AddNote keeps that
 * index in step with the XML as it creates elements. QuestlogNote reads and writes its id, title,
 * visibility and content directly on its element, so all edits land in the shared XmlDocument.
 */
using System.Xml;
using System.Linq;
using System.Collections.Generic;
using GalsaNia.Game.Core.Util;

namespace GalsaNia.Game.Core.Game
{
    class QuestlogNote
    {
        private XmlElement _element;

        /// <summary>
        /// Returns the raw inner XML, so markup added through AddData comes back as markup rather
        /// than as escaped text.
        /// </summary>
        public string Data { get { return _element.InnerXml; } }

        public QuestlogNote(XmlElement element)
        {
            _element = element;
        }

        public void AddData(string data)
        {
            if (_element.InnerXml == null)
            {
                _element.InnerXml = "";
            }
            // Data is appended rather than replaced, and the combined string is parsed as XML, so
            // each piece must keep the content well-formed; adding "a" and then "b" gives "ab".
            _element.InnerXml += data;
        }

        public bool Visible
        {
            get
            {
                // The comparison is against true.ToString(), which is "True", the same text Show
                // writes. A note with no attribute, or with a lowercase "true", therefore counts
                // as hidden.
                return _element.GetAttribute("visible") == true.ToString();
            }
        }

        public string Id
        {
            get
            {
                return _element.GetAttribute("id");
            }
            set
            {
                _element.SetAttribute("id", value);
            }
        }

        public string Title
        {
            get
            {
                return _element.GetAttribute("title");
            }
            set
            {
                _element.SetAttribute("title", value);
            }
        }

        public void Show()
        {
            _element.SetAttribute("visible", true.ToString());
        }
    }

    class QuestlogNoteCategory
    {
        private XmlElement _element;
        private SortedDictionary<int, List<QuestlogNote>> _notes = new SortedDictionary<int, List<QuestlogNote>>();

        public QuestlogNoteCategory(XmlElement element)
        {
            _element = element;
            foreach (XmlNode pageNode in _element.SelectNodes("page"))
            {
                int page = -1;
                XmlElement pageElement = pageNode as XmlElement;
                // Pages whose id is not an integer are skipped. A page with no notes never gets a
                // key, so it does not appear in Pages.
                if (int.TryParse(pageElement.GetAttribute("id"), out page))
                {
                    foreach (XmlNode noteNode in pageNode.SelectNodes("note"))
                    {
                        if (!_notes.ContainsKey(page))
                        {
                            _notes.Add(page, new List<QuestlogNote>());
                        }
                        _notes[page].Add(new QuestlogNote(noteNode as XmlElement));
                    }
                }
            }
        }

        public string Id
        {
            get
            {
                return _element.GetAttribute("id");
            }
            set
            {
                _element.SetAttribute("id", value);
            }
        }

        public bool Visible
        {
            get
            {
                // The category counts as visible as soon as any note on any page is visible.
                foreach (List<QuestlogNote> noteList in _notes.Values)
                {
                    foreach (QuestlogNote note in noteList)
                    {
                        if (note.Visible)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        public IEnumerable<int> Pages { get { return _notes.Keys; } }

        /// <summary>
        /// Collects each page at most once, in ascending order, once it finds one visible note
        /// there; for example, pages 1, 3 and 4 with visible notes only on 3 and 4 give [3, 4].
        /// </summary>
        public IEnumerable<int> GetVisiblePages()
        {
            List<int> pages = new List<int>();
            foreach(KeyValuePair<int, List<QuestlogNote>> pair in _notes)
            {
                foreach(QuestlogNote note in pair.Value)
                {
                    if(note.Visible)
                    {
                        pages.Add(pair.Key);
                        break;
                    }
                }
            }
            return pages;
        }

        public IEnumerable<QuestlogNote> GetNotes(int page)
        {
            if (_notes.ContainsKey(page))
            {
                return _notes[page];
            }
            else
            {
                // Callers get null rather than an empty sequence for a page that has no entry.
                return null;
            }
        }

        public IEnumerable<QuestlogNote> Notes
        {
            get
            {
                List<QuestlogNote> noteList = new List<QuestlogNote>();
                foreach (List<QuestlogNote> notes in _notes.Values)
                {
                    noteList.AddRange(notes);
                }
                return noteList;
            }
        }

        public QuestlogNote AddNote(int page, string noteId, string noteData)
        {
            if (!_notes.ContainsKey(page))
            {
                _notes.Add(page, new List<QuestlogNote>());
            }
            // The page is matched by numeric comparison and created with its id if missing, so
            // later lookups for the same number find it.
            XmlElement pageElement = _element.SelectSingleNode(string.Format("page[@id={0}]", page)) as XmlElement;
            if (pageElement == null)
            {
                pageElement = _element.OwnerDocument.CreateElement("page");
                pageElement.SetAttribute("id", page.ToString());
                _element.AppendChild(pageElement);
            }
            XmlElement noteElement = pageElement.SelectSingleNode(string.Format("note[@id='{0}']", noteId)) as XmlElement;
            // If a note with this id already exists, its data is appended to and a fresh wrapper
            // over the same element is returned. Only new elements go into the index, so an
            // existing note is not listed twice.
            bool isNew = noteElement == null;
            if (isNew)
            {
                noteElement = pageElement.OwnerDocument.CreateElement("note");
                pageElement.AppendChild(noteElement);
            }
            QuestlogNote note = new QuestlogNote(noteElement);
            note.Id = noteId;
            note.AddData(noteData);
            if (isNew)
            {
                _notes[page].Add(note);
            }

            return note;
        }

        internal bool ContainsPage(int page)
        {
            return _notes.ContainsKey(page);
        }

        internal bool IsFirstPage(int page)
        {
            int[] visiblePages = GetVisiblePages().ToArray();
            // True only when page is the lowest-numbered page that has a visible note. If no note
            // is visible, the result is false for every page.
            return _notes.Keys.Count > 0 && visiblePages.Length > 0 && visiblePages[0] == page;
        }
    }
}

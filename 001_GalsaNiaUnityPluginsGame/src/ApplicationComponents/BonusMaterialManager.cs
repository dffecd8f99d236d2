/*
 * Loads a "bonus" XML text resource during Init and builds a map from category id to unlock ids,
 * each with its list of resource paths. It then reports which items in a category are unlocked by
 * checking each unlock id against the config's Unlocks collection. The unlocked state is worked
 * out again on every query and never cached, so changes to the config's unlocks show up on the
 * next call. Init must have run before GetItems or HasUnlockedItems; until then every category
 * counts as unknown.
 */
using GalsaNia.Game.Core.Util;
using GalsaNia.UnityPlugins.Game.GUI;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    public class BonusMaterialManager : AbstractApplicationComponent
    {
        /// <summary>
        /// A resource path paired with whether its unlock id was present in the config at the
        /// moment GetItems built it.
        /// </summary>
        public class Item
        {
            public string Resource { get; private set; }
            public bool Unlocked { get; private set; }

            public Item(string resouce, bool unlocked)
            {
                this.Resource = resouce;
                this.Unlocked = unlocked;
            }
        }

        /// <summary>
        /// Groups a category's resource paths by unlock id, so one unlock id can release several
        /// items at once.
        /// </summary>
        private class Category
        {
            /// <summary>
            /// Creates the list the first time an unlock id is seen; a path added twice is kept
            /// twice.
            /// </summary>
            public void AddItem(string unlockId, string item)
            {
                if (!_unlockItems.ContainsKey(unlockId))
                {
                    _unlockItems.Add(unlockId, new List<string>());
                }
                _unlockItems[unlockId].Add(item);
            }

            public IEnumerable<KeyValuePair<string, List<string>>> Items
            {
                get
                {
                    return _unlockItems;
                }
            }

            private Dictionary<string, List<string>> _unlockItems = new Dictionary<string, List<string>>();
        }

        /// <summary>
        /// Keyed by the category element's "id" attribute and filled only by InitItems.
        /// </summary>
        private Dictionary<string, Category> _categories = new Dictionary<string, Category>();

        public static string CATEGORY_CONCEPT = @"concept_art_gallery";
        public static string CATEGORY_MODEL = @"3d_model_gallery";
        public static string CATEGORY_ARTWORK = @"artworks";
        public static string CATEGORY_SOUNDTRACK = @"soundtrack";
        public static string CATEGORY_INCONCERT = @"raven_in_concert";

        public BonusMaterialManager(AbstractGameApplication application)
            : base(application)
        {

        }

        /// <summary>
        /// Items are loaded before base.Init runs.
        /// </summary>
        public override void Init()
        {
            InitItems();
            base.Init();
        }
        private void InitItems()
        {
            // If the resource is missing, nothing is loaded and GetItems returns null for every
            // category.
            TextAsset file = Application.ResourceManager.GetResource<TextAsset>(@"bonus");
            if (file != null)
            {
                XmlDocument document = new XmlDocument();
                document.LoadXml(file.text);
                // "//category" matches category elements at any depth, while "unlock" only matches
                // direct children of a category.
                foreach (XmlElement category in document.SelectNodes("//category"))
                {
                    string categoryId = category.GetAttribute("id");
                    foreach (XmlElement unlock in category.SelectNodes("unlock"))
                    {
                        foreach (XmlElement item in unlock.ChildNodes)
                        {
                            string src = item.GetAttribute("src");
                            // Children without a "src" attribute are skipped, so a category whose
                            // items all lack one never gets an entry.
                            if (!string.IsNullOrEmpty(src))
                            {
                                if (!_categories.ContainsKey(categoryId))
                                {
                                    _categories.Add(categoryId, new Category());
                                }
                                _categories[categoryId].AddItem(unlock.GetAttribute("id"), item.GetAttribute("src"));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true at the first unlocked item and false for an unknown category.
        /// </summary>
        public bool HasUnlockedItems(string category)
        {
            if(_categories.ContainsKey(category))
            {
                foreach(Item i in GetItems(category))
                {
                    if (i.Unlocked)
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns null, not an empty array, for a null or unknown category. Example: if unlock
        /// "u1" holds two paths and Unlocks contains "u1", both come back as Items with Unlocked
        /// set to true.
        /// </summary>
        public Item[] GetItems(string category)
        {
            if (category != null && _categories.ContainsKey(category))
            {
                List<Item> items = new List<Item>();
                foreach (var unlock in _categories[category].Items)
                {
                    foreach (var item in unlock.Value)
                    {
                        // Logs each unlocked item on every call, so repeated queries log
                        // repeatedly.
                        if(Application.Config.Data.Unlocks.Contains(unlock.Key))
                        {
                            Debug.Log("content '" + item + "' is unlocked!");
                        }
                        items.Add(new Item(item, Application.Config.Data.Unlocks.Contains(unlock.Key)));
                    }
                }
                return items.ToArray();
            }
            return null;
        }
    }
}

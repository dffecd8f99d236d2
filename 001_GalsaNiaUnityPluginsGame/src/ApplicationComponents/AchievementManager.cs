/*
 * Keeps the unlock state of the achievements defined in the "achievements" XML resource, keyed by
 * id. Init parses every achievement element into an AchievementData with its required count, its
 * required flag set and optional bonus content. When the game context changes, the manager
 * attaches itself as the context's achievement observer. It grants unconditioned achievements the
 * core reports as granted, and conditioned ones whose reported state meets their conditions.
 * Chapter completion and system calls can grant directly; granting here sets the in-memory flag
 * and logs, and subclasses can override it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.InputProvider;
using GalsaNia.UnityPlugins.Game.View;
using LumenWorks.Framework.IO.Csv;
using UnityEngine;
using System.Xml;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    public class AchievementManager : AbstractApplicationComponent
    {

        /// <summary>
        /// Holds the definition and the runtime unlock flag of one achievement. An achievement with
        /// no count element and no flags element is unconditioned; a flags element that is present
        /// but empty still makes it conditioned, because the set is then non-null.
        /// </summary>
        protected class AchievementData
        {

            public string Id { get; set; }
            public int? Index { get; set; }
            public string BonusContet { get; set; }
            public bool IsUnlocked { get; set; }
            public bool IsUnconditioned { get { return (_requiredCount == 0) && (_requiredFlags == null); } }
            public bool HasBonusContent { get { return !String.IsNullOrEmpty(BonusContet); } }

            private int _requiredCount = 0;
            private HashSet<string> _requiredFlags = null;

            public float CompletionPercentage = 0f;

            public void FromXml(XmlElement node, AchievementManager mgr)
            {
                Id = node.GetAttribute("id");
                IsUnlocked = false;

                int index;
                // Index stays null unless _indices already holds this id, so LoadIndicesCSV has to
                // run before LoadAchievementsXml for indices to be attached.
                if (mgr.TryGetAchievementIndex(Id, out index))
                {
                    Index = index;
                }

                if (node.HasAttribute("unlocks"))
                {
                    BonusContet = node.GetAttribute("unlocks");
                }

                if (node.SelectSingleNode("count") != null)
                {
                    // int.Parse throws on a non-numeric count, which aborts loading the whole XML.
                    _requiredCount = int.Parse(node.SelectSingleNode("count").InnerText);
                }

                if (node.SelectSingleNode("flags") != null)
                {
                    _requiredFlags = new HashSet<string>();
                    foreach (XmlElement flagNode in node.SelectSingleNode("flags").ChildNodes)
                    {
                        // Flags come from the child element names, not from their text.
                        _requiredFlags.Add(flagNode.Name);
                    }
                }

                if (node.HasAttribute("completionPercentage"))
                {
                    // Parsed with the invariant culture, so "12.5" means 12.5 under any locale; if
                    // parsing fails, TryParse writes 0 into the field.
                    float.TryParse(node.GetAttribute("completionPercentage"), NumberStyles.Float, CultureInfo.InvariantCulture, out CompletionPercentage);
                }
            }

            public bool IsConditionMet(AchievementState state)
            {
                if (state.GetCount() < _requiredCount)
                {
                    return false;
                }

                // SetEquals requires the exact set: required {a, b} fails against reported {a, b,
                // c}, and also against {a}.
                if ((_requiredFlags != null) && (!_requiredFlags.SetEquals(state.GetFlags())))
                {
                    return false;
                }

                return true;
            }
        }

        protected Dictionary<string, AchievementData> _achievements;
        protected Dictionary<string, int> _indices;
        
        public AchievementManager(AbstractGameApplication application) : base(application)
        {
        }

        public override void Init()
        {
            LoadAchievementsXml();
            base.Init();
        }

        public IEnumerable<string> GetAchievements()
        {
            foreach (string achievement in _achievements.Keys)
            {
                yield return achievement;
            }
        }

        protected void LoadAchievementsXml()
        {
            _achievements = new Dictionary<string, AchievementData>();
            TextAsset xml = Application.ResourceManager.GetResource<TextAsset>("achievements");
            if (xml != null)
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml.text);

                foreach (XmlElement node in doc.SelectNodes("achievements/achievement"))
                {
                    AchievementData item = new AchievementData();
                    item.FromXml(node, this);
                    // Dictionary.Add throws on a repeated id, so a duplicate achievement id stops
                    // the load.
                    _achievements.Add(item.Id, item);
                }
            }
        }

        protected virtual void LoadIndicesCSV(string indicesResourceName)
        {
            _indices = new Dictionary<string, int>();

            TextAsset csv = Application.ResourceManager.GetResource<TextAsset>(indicesResourceName);
            if (csv == null)
            {
                return;
            }

            // Reads semicolon-separated records with no header row. Records without exactly two
            // fields or with a non-integer index are skipped, and a later row for the same id
            // overwrites the earlier one; for example "intro;3" stores intro -> 3.
            CsvReader reader = new CsvReader(new StringReader(csv.text), false, ';');
            while (reader.ReadNextRecord()) {
                if (reader.FieldCount != 2)
                {
                    continue;
                }

                string id = reader[0];
                int index;
                if (int.TryParse(reader[1], out index))
                {
                    _indices[id] = index;
                }
            }
        }

        /// <summary>
        /// Returns false with index 0 when no indices were loaded or the id is absent.
        /// </summary>
        protected virtual bool TryGetAchievementIndex(string id, out int index)
        {
            if ((_indices != null) && (_indices.ContainsKey(id)))
            {
                index = _indices[id];
                return true;
            }
            index = 0;
            return false;
        }

        public override void OnGameContextChanged(GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
        {
            base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);

            // unsubscribe old observers
            if (oldContext != null)
            {
                // Setting the delegates to null detaches whatever observer the old context had,
                // not only this manager.
                oldContext.AchievementSystem.OnAchievementGranted = null;
                oldContext.AchievementSystem.OnAchievementUpdated = null;
            }

            // subscribe new observers
            if (newContext != null)
            {
                // Assignment replaces any observer already set on the new context.
                newContext.AchievementSystem.OnAchievementGranted
                    = new AchievementSystem.AchievementGrantedDelegate(OnAchievementGranted);
                newContext.AchievementSystem.OnAchievementUpdated
                    = new AchievementSystem.AchievementUpdatedDelegate(OnAchievementUpdated);
            }
        }
        
        public void GrantSystemAchievement(string id)
        {
            // Only unconditioned achievements can be granted this way. Unlike the observers, this
            // doesn't check IsUnlocked, so a repeat call runs GrantAchievement again.
            if ((_achievements.ContainsKey(id)) && (_achievements[id].IsUnconditioned))
            {
                GrantAchievement(_achievements[id]);
            }
            else
            {
                Debug.Log("system achievement '" + id + "' not found or not unconditioned!");
            }
        }

        protected virtual void OnAchievementGranted(string id)
        {
            AchievementData a;
            if ((_achievements.TryGetValue(id, out a)) && (a.IsUnconditioned) && (!a.IsUnlocked))
            {
                GrantAchievement(a);
            }
        }

        protected virtual void OnAchievementUpdated(AchievementState state)
        {
            AchievementData a;
            // A conditioned achievement unlocks on the first update whose state meets
            // IsConditionMet; once it is unlocked, later updates are ignored.
            if ((_achievements.TryGetValue(state.Id, out a)) && (a.IsConditionMet(state)) && (!a.IsUnlocked))
            {
                GrantAchievement(a);
            }
        }
        
        protected virtual void GrantAchievement(AchievementData achievement)
        {
            achievement.IsUnlocked = true;

            Debug.Log("[Achievement] *** Achievement '" + achievement.Id + "' has been unlocked! ***");

            // The on-screen message appears only at debug level Dbg or above and when a DebugView
            // exists; the log line is written in every case.
            if (Application.GetDebugLevel() >= DebugLevel.Dbg)
            {
                if (Application.DebugView != null) {
                    Application.DebugView.ShowMessage("*** Unlocked Achievement '" + achievement.Id + "' ***", 3);
                }                
            }
        }

        public bool GetAchievementState(string id)
        {
            // Unknown ids read as locked.
            return (_achievements.ContainsKey(id)) && (_achievements[id].IsUnlocked);
        }

        public virtual void ChapterComplete(string chapterId)
        {
            AchievementData a;
            // Chapter achievements are looked up by "complete_" plus the chapter id, so chapter c3
            // maps to complete_c3. They are granted without checking their conditions.
            if ((_achievements.TryGetValue("complete_" + chapterId, out a)) && (!a.IsUnlocked))
            {
                GrantAchievement(a);
            }
        }
    }
}

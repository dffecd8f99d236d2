using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Xml;
using GalsaNia.Game.Core.Assets.Sequence;
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.Game.Core.Game;

namespace GalsaNia.Game.Core.Assets
{
    /// <summary>
    /// Actions played in order by sync group: the actions of one group start together and the
    /// next group starts when they are all Done. Built from
    /// <c>&lt;sequence id="..." blocking="true"&gt;&lt;action type="Fade" time="1" sync="a"/&gt;...&lt;/sequence&gt;</c>.
    /// </summary>
    public class ActionSequence : Asset
    {
        private readonly List<ActionSyncGroup> _groups = new List<ActionSyncGroup>();
        private readonly List<SeqAction> _activeActions = new List<SeqAction>();
        private readonly List<SeqAction> _pendingActions = new List<SeqAction>();
        private GameContext _context;
        private int _groupIndex;

        /// <summary>
        /// Whether the player's input is blocked while the sequence plays.
        /// </summary>
        public bool Blocking { get; set; }

        /// <summary>
        /// Whether the sequence comes from the global data rather than the chapter's.
        /// </summary>
        public bool Global { get; set; }

        /// <summary>
        /// Set by the player for sequences played on a channel other than the main one.
        /// </summary>
        public bool IsBackgroundSequence { get; set; }

        /// <summary>
        /// The item the interaction that started the sequence is about; may be null.
        /// </summary>
        public AssetReference TargetItem { get; set; }

        public bool IsRunning { get; private set; }

        public List<SeqAction> ActiveActions
        {
            get { return _activeActions; }
        }

        /// <summary>
        /// Actions of the current group that wait to activate.
        /// </summary>
        public IEnumerable<SeqAction> PendingActions
        {
            get { return _pendingActions; }
        }

        /// <summary>
        /// The groups after the current one.
        /// </summary>
        public IEnumerable<ActionSyncGroup> PendingSyncGroups
        {
            get
            {
                for (int i = IsRunning ? _groupIndex + 1 : 0; i < _groups.Count; i++)
                {
                    yield return _groups[i];
                }
            }
        }

        /// <summary>
        /// Adds the action to the last group when it names the same sync group, else in a new one.
        /// </summary>
        public void AddAction(SeqAction action)
        {
            ActionSyncGroup last = _groups.Count > 0 ? _groups[_groups.Count - 1] : null;
            if (last == null || string.IsNullOrEmpty(action.SyncGroup) || last.Id != action.SyncGroup)
            {
                last = new ActionSyncGroup(action.SyncGroup);
                _groups.Add(last);
            }
            last.Actions.Add(action);
            action.OwnerSequence = this;
        }

        public IEnumerable<SeqAction> GetActions()
        {
            foreach (ActionSyncGroup group in _groups)
            {
                foreach (SeqAction action in group.Actions)
                {
                    yield return action;
                }
            }
        }

        /// <summary>
        /// The actions that start with the sequence.
        /// </summary>
        public IEnumerable<SeqAction> GetInitialActions()
        {
            return _groups.Count > 0 ? _groups[0].Actions : new List<SeqAction>();
        }

        /// <summary>
        /// The actions marked preload="true".
        /// </summary>
        public IEnumerable<SeqAction> GetPreloadActions()
        {
            foreach (SeqAction action in GetActions())
            {
                if (action.Preload)
                {
                    yield return action;
                }
            }
        }

        /// <summary>
        /// Starts at the first group.
        /// </summary>
        public void Begin(GameContext context)
        {
            _context = context;
            _activeActions.Clear();
            _pendingActions.Clear();
            IsRunning = true;
            _groupIndex = -1;
            NextGroup();
        }

        /// <summary>
        /// Activates what may activate, updates the active actions and completes the Done ones;
        /// true once the last group is done.
        /// </summary>
        public bool Update(int milliseconds)
        {
            if (!IsRunning)
            {
                return true;
            }
            while (true)
            {
                foreach (SeqAction action in _pendingActions.ToArray())
                {
                    // An action that was Done while it waited (e.g. it could not prepare) passes
                    // through, so it cannot stall the sequence.
                    if (action.Done || action.MayActivate())
                    {
                        _pendingActions.Remove(action);
                        _activeActions.Add(action);
                        action.Activate();
                    }
                }
                foreach (SeqAction action in _activeActions.ToArray())
                {
                    if (!action.Done)
                    {
                        action.Update(milliseconds);
                    }
                    if (action.Done)
                    {
                        _activeActions.Remove(action);
                        action.Deactivate(false);
                    }
                }
                if (_pendingActions.Count > 0 || _activeActions.Count > 0)
                {
                    return false;
                }
                if (!NextGroup())
                {
                    IsRunning = false;
                    return true;
                }
                // The next group starts in the same frame, without time passing for it.
                milliseconds = 0;
            }
        }

        /// <summary>
        /// Stops the sequence: the active actions abort.
        /// </summary>
        public void Abort()
        {
            foreach (SeqAction action in _activeActions.ToArray())
            {
                action.Deactivate(true);
            }
            _activeActions.Clear();
            _pendingActions.Clear();
            IsRunning = false;
        }

        /// <summary>
        /// Asks the active actions to finish now.
        /// </summary>
        public void Skip()
        {
            foreach (SeqAction action in _activeActions.ToArray())
            {
                action.Skip();
            }
        }

        public void SendEvent(string name)
        {
            foreach (SeqAction action in _activeActions.ToArray())
            {
                action.OnSequenceEvent(name);
            }
        }

        private bool NextGroup()
        {
            _groupIndex++;
            if (_groupIndex >= _groups.Count)
            {
                return false;
            }
            foreach (SeqAction action in _groups[_groupIndex].Actions)
            {
                _pendingActions.Add(action);
                action.Prepare(this, _context);
            }
            return true;
        }

        /// <summary>
        /// Builds a sequence from its element: id, blocking and global attributes, and one
        /// &lt;action type="..."&gt; child per action whose other attributes set the action's
        /// properties by name (sync, duration, id and preload included). Unknown types are left
        /// out with a log line.
        /// </summary>
        public static ActionSequence FromXml(XmlElement element, BaseActionFactory factory)
        {
            ActionSequence seq = new ActionSequence();
            seq.Id = element.GetAttribute("id");
            seq.Blocking = ParseBool(element.GetAttribute("blocking"), true);
            seq.Global = ParseBool(element.GetAttribute("global"), false);
            seq.IsBackgroundSequence = ParseBool(element.GetAttribute("background"), false);
            foreach (XmlNode node in element.ChildNodes)
            {
                XmlElement child = node as XmlElement;
                if (child == null)
                {
                    continue;
                }
                string type = child.GetAttribute("type");
                SeqAction action = factory.BuildActionByTypeName(type);
                if (action == null)
                {
                    GameCoreLogger.Log(GameCoreLogger.CoreLogLevel.Warning, "sequence '" + seq.Id + "': unknown action type '" + type + "'");
                    continue;
                }
                action.Type = type;
                foreach (XmlAttribute attribute in child.Attributes)
                {
                    if (attribute.Name != "type")
                    {
                        SetMember(action, attribute.Name == "sync" ? "SyncGroup" : attribute.Name, attribute.Value);
                    }
                }
                seq.AddAction(action);
            }
            return seq;
        }

        private static bool ParseBool(string text, bool defaultValue)
        {
            return string.IsNullOrEmpty(text) ? defaultValue : text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        private static void SetMember(SeqAction action, string name, string text)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
            PropertyInfo property = action.GetType().GetProperty(name, flags);
            if (property != null && property.CanWrite)
            {
                property.SetValue(action, Convert(text, property.PropertyType));
                return;
            }
            FieldInfo field = action.GetType().GetField(name, flags);
            if (field != null)
            {
                field.SetValue(action, Convert(text, field.FieldType));
                return;
            }
            GameCoreLogger.Log(GameCoreLogger.CoreLogLevel.Warning, "action '" + action.Type + "' has no member '" + name + "'");
        }

        private static object Convert(string text, Type type)
        {
            if (type == typeof(string))
            {
                return text;
            }
            if (type == typeof(bool))
            {
                return ParseBool(text, false);
            }
            if (type == typeof(AssetReference))
            {
                return string.IsNullOrEmpty(text) ? null : new AssetReference(text);
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text, true);
            }
            if (type == typeof(Pixelpracht.Drawing.Color))
            {
                double[] v = ParseNumbers(text);
                Pixelpracht.Drawing.Color color = new Pixelpracht.Drawing.Color();
                color.Red = v.Length > 0 ? v[0] : 0;
                color.Green = v.Length > 1 ? v[1] : 0;
                color.Blue = v.Length > 2 ? v[2] : 0;
                color.Alpha = v.Length > 3 ? v[3] : 1;
                return color;
            }
            if (type == typeof(object[]))
            {
                return text.Split(',');
            }
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        private static double[] ParseNumbers(string text)
        {
            string[] parts = text.Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            double[] values = new double[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                values[i] = double.Parse(parts[i], CultureInfo.InvariantCulture);
            }
            return values;
        }
    }
}

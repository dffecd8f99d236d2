using System;
using System.Xml;
using GalsaNia.Game.Core.Game;

namespace GalsaNia.Game.Core.Assets
{
    /// <summary>
    /// The saved state of one item, kept in its element of the game state: scene, location,
    /// visual state, interaction mode, mouse-over text and interactions (an interaction's id is
    /// "examine" or the id of an item used on it, its value the sequence it plays).
    /// </summary>
    public class ItemState
    {
        public const string NoInteraction = "none";

        protected readonly XmlElement _node;

        public ItemState(XmlElement node)
        {
            _node = node;
        }

        public string CurrentScene
        {
            get { return _node.GetAttribute("scene"); }
            set { _node.SetAttribute("scene", value); }
        }

        public string CurrentLocation
        {
            get { return _node.GetAttribute("location"); }
            set { _node.SetAttribute("location", value); }
        }

        /// <summary>
        /// "default" until another state is set.
        /// </summary>
        public string VisualState
        {
            get { return _node.HasAttribute("visualstate") ? _node.GetAttribute("visualstate") : "default"; }
            set { _node.SetAttribute("visualstate", value); }
        }

        /// <summary>
        /// None when the mode is missing or unknown.
        /// </summary>
        public InteractionMode InteractionMode
        {
            get
            {
                InteractionMode mode;
                return Enum.TryParse(_node.GetAttribute("mode"), out mode) ? mode : InteractionMode.None;
            }
        }

        public string MouseOverTextId
        {
            get { return _node.GetAttribute("text"); }
        }

        /// <summary>
        /// NoInteraction when the state has no such interaction.
        /// </summary>
        public string GetInteractionSequenceId(string interaction)
        {
            XmlElement e = GameState.FindEntry(_node, "interaction", interaction);
            return e != null && e.HasAttribute("sequence") ? e.GetAttribute("sequence") : NoInteraction;
        }
    }
}

/*
 * Keeps the player's party as "member" entries, keyed by character id, in the party section of the
 * game state, and resolves them to Character assets on each read. Start binds the component to
 * that section and Stop drops it; before Start and after Stop, every query answers empty or false
 * and Add and Remove change nothing. Each change to the membership raises its own event.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Util;

namespace GalsaNia.Game.Core.Assets
{
    /// <summary>
    /// The characters the player can switch between, kept as members of the game state's party
    /// in the order they joined; a hidden member gets no portrait.
    /// </summary>
    public class Party : GameComponent
    {
        public EventUtil<EventHandler> PartyChanged = new EventUtil<EventHandler>();
        public EventUtil<EventHandler<AssetEventArgs>> CharacterAdded = new EventUtil<EventHandler<AssetEventArgs>>();
        public EventUtil<EventHandler<AssetEventArgs>> CharacterRemoved = new EventUtil<EventHandler<AssetEventArgs>>();

        /// <summary>
        /// The party section of the game state; null before Start and after Stop, and each member
        /// lookup checks it first.
        /// </summary>
        private XmlElement _node;

        public Party(GameContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Members whose asset is not found are left out; none while the party is not started.
        /// </summary>
        public IEnumerable<Character> CurrentChars
        {
            get
            {
                List<Character> characters = new List<Character>();
                if (_node != null)
                {
                    foreach (XmlNode n in _node.SelectNodes("member"))
                    {
                        // An id that resolves to an asset other than a Character is skipped as
                        // well, since the cast gives null.
                        Character character = Asset.Find(((XmlElement)n).GetAttribute("id")) as Character;
                        if (character != null)
                        {
                            characters.Add(character);
                        }
                    }
                }
                return characters;
            }
        }

        public int CurrentCharsCount
        {
            // Counts only resolved characters, not member entries: three entries with one unknown
            // id give 2.
            get { return new List<Character>(CurrentChars).Count; }
        }

        /// <summary>
        /// Reads the party of the current game state and raises PartyChanged.
        /// </summary>
        public void Start()
        {
            _node = Context.GameState.GetSection("party");
            PartyChanged.Invoke(this, EventArgs.Empty);
        }

        public void Stop()
        {
            _node = null;
        }

        public bool IsCharacterInParty(string characterId)
        {
            return GetMember(characterId) != null;
        }

        public bool IsActiveCharacter(Character character)
        {
            // Reads the game state directly, so the answer does not depend on Start or on
            // membership.
            return character != null && Context.GameState != null && character.Id == Context.GameState.GetCurrentCharacterId();
        }

        public bool IsHiddenCharacter(Character character)
        {
            XmlElement member = character == null ? null : GetMember(character.Id);
            bool hidden;
            // Hidden only when bool.TryParse reads the value as true, such as "true" or "True"; a
            // missing or unparseable value such as "yes" leaves the member visible.
            return member != null && bool.TryParse(member.GetAttribute("hidden"), out hidden) && hidden;
        }

        public void Add(Character character)
        {
            // The membership check keeps ids unique, so adding a member twice raises no second
            // event.
            if (_node != null && GetMember(character.Id) == null)
            {
                GameState.GetEntry(_node, "member", character.Id);
                CharacterAdded.Invoke(this, new AssetEventArgs(character));
            }
        }

        public void Remove(Character character)
        {
            if (GetMember(character.Id) != null)
            {
                GameState.RemoveEntry(_node, "member", character.Id);
                CharacterRemoved.Invoke(this, new AssetEventArgs(character));
            }
        }

        private XmlElement GetMember(string characterId)
        {
            return _node == null ? null : GameState.FindEntry(_node, "member", characterId);
        }
    }
}

/*
 * Draws a mob on a trap-dodge board: setting Field stores its grid cell and moves the sprite to
 * the board coordinates BoardContext computes.
 */
using GalsaNia.UnityPlugins.Game.GUI;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Minigames.TrapDodge
{
    public class GuiMob : GuiSprite
    {
        public ITrapDodgeBordContext BoardContext;

        private Position _pos;
        public GuiMob(string name)
            : base(name)
        {
            
        }

        public Position Field
        {
            get
            {
                return _pos;
            }
            set
            {
                // BoardContext must be assigned before Field is set, since it is used here without
                // a null check.
                _pos = value;
                //update drawable position
                Position sPosition = BoardContext.FieldToBoardPosition(_pos.X, _pos.Y);
                X = sPosition.X;
                Y = sPosition.Y;
            }
        }
    }
}

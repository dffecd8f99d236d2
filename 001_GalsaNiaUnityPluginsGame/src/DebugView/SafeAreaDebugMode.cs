/*
 * Debug page that marks the corners of the GUI system's safe frame with four small yellow sprites.
 * The constructor builds a 16 by 16 yellow texture and one hidden sprite per corner. The page
 * button and joystick button 7 both flip the visibility of all four sprites.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
    /// <summary>
    /// Debug mode to show the currently active safe area.
    /// </summary>
    public class SafeAreaDebugMode : DebugMode
    {
        private const int BORDER = 1;

        // -----------------------------------------------
        #region members
        // -----------------------------------------------

        private GuiSystem _guiSystem;

        private GuiSprite _safeAreaTL;
        private GuiSprite _safeAreaBL;
        private GuiSprite _safeAreaTR;
        private GuiSprite _safeAreaBR;

        private Texture2D _sfTex;
        #endregion

        // -----------------------------------------------
        #region construction
        // -----------------------------------------------
        public SafeAreaDebugMode(DebugView view)  : base(view)
        {
            // CreateSprite uses it directly, so the view must already have a GUI system when this
            // mode is built.
            _guiSystem = view.Application.GuiSystem;
            _sfTex = new Texture2D(16, 16);
            // Clamp keeps the texture edges from wrapping when the sprite samples it.
            _sfTex.wrapMode = TextureWrapMode.Clamp;
            for (int x = 0; x < _sfTex.width; x++)
            {
                for (int y = 0; y < _sfTex.height; y++)
                {
                    _sfTex.SetPixel(x, y, Color.yellow);
                }
            }
            // Apply uploads the SetPixel changes; without it the texture would not show the yellow
            // fill.
            _sfTex.Apply();

            _safeAreaTL = CreateSprite(Container.VerticalAlignment.Top,     Container.HorizontalAlignment.Left);
            _safeAreaBL = CreateSprite(Container.VerticalAlignment.Bottom,  Container.HorizontalAlignment.Left);
            _safeAreaTR = CreateSprite(Container.VerticalAlignment.Top,     Container.HorizontalAlignment.Right);
            _safeAreaBR = CreateSprite(Container.VerticalAlignment.Bottom,  Container.HorizontalAlignment.Right);
        }

        private GuiSprite CreateSprite(Container.VerticalAlignment vAlign, Container.HorizontalAlignment hAlign)
        {
            // Parented to SafeFrame, so the anchors below refer to the safe area rather than the
            // full screen.
            GuiSprite sprite = _guiSystem.Application.GuiElementFactory.Create<GuiSprite>("DebugView/SafeArea", _guiSystem.SafeFrame);
            sprite.VAnchor = vAlign;
            sprite.HAnchor = hAlign;
            // The origin equals the anchor, so each sprite's matching corner sits on the frame's
            // corner and the sprite lies inside the frame.
            sprite.VOrigin = vAlign;
            sprite.HOrigin = hAlign;
            sprite.Width = 16;
            sprite.Height = 16;
            // Hidden until toggled, and excluded from picking.
            sprite.Visible = false;
            sprite.Pickable = false;
            sprite.TextureAtlas = _sfTex;

            return sprite;
        }
        public override string Name
        {
            get { return "Safe Area"; }
        }

        public override string Description
        {
            get { return "Show the current active safe area."; }
        }

        #endregion

        // -----------------------------------------------
        #region logic
        // -----------------------------------------------

        public override void Update()
        {
            // Each sprite is flipped on its own; they stay in step because all four start hidden
            // and are always toggled together.
            if (Input.GetKeyDown(KeyCode.JoystickButton7))
            {
                _safeAreaTL.Visible = !_safeAreaTL.Visible;
                _safeAreaBL.Visible = !_safeAreaBL.Visible;
                _safeAreaTR.Visible = !_safeAreaTR.Visible;
                _safeAreaBR.Visible = !_safeAreaBR.Visible;
            }
        }

        public override void PrintContent()
        {
            // The button is drawn only when a GUI system was found.
            if (_guiSystem != null)
            {
                if (GUILayout.Button("Show/hide safe area", GUILayout.Width(200)))
                {
                    _safeAreaTL.Visible = !_safeAreaTL.Visible;
                    _safeAreaBL.Visible = !_safeAreaBL.Visible;
                    _safeAreaTR.Visible = !_safeAreaTR.Visible;
                    _safeAreaBR.Visible = !_safeAreaBR.Visible;
                }
            }
        }

        #endregion
    }
}

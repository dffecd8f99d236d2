/*
 * Copies button settings between this properties object and its Button target. OnPush writes the
 * default size, tooltip, tooltip loca key and state names onto the button, and OnPull reads the
 * same four values back. OnPush also builds an image atlas from Texture and TxaData, but only when
 * the button has no atlas yet.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI.Properties
{
    class ButtonProperties : GuiSpriteProperties
    {
        public Vector2 DefaultSize = new Vector2();

        public string ToolTip;

        public string ToolTipLocaKey;

        public TextAsset TxaData;

        public string[] StateNames;

        public Button Button
        {
            get { return this.Target as Button; }
        }

        protected override void OnPush()
        {
            base.OnPush();
            this.Button.DefaultSize = this.DefaultSize;
            this.Button.ToolTip = this.ToolTip;
            this.Button.ToolTipLocaKey = this.ToolTipLocaKey;
            this.Button.StateNames = this.StateNames;

            // OnPull never reads the atlas back, so once the button holds one, later pushes keep
            // it even if Texture or TxaData change.
            if (this.Button.ImageAtlas == null && this.Texture != null)
            {
                this.Button.ImageAtlas = new Image.ImageAtlas(this.Texture as Texture2D, this.TxaData.bytes);
            }
        }

        protected override void OnPull()
        {
            base.OnPull();
            this.DefaultSize = this.Button.DefaultSize;
            this.ToolTip = this.Button.ToolTip;
            this.ToolTipLocaKey = this.Button.ToolTipLocaKey;
            this.StateNames = this.Button.StateNames;
        }
    }
}

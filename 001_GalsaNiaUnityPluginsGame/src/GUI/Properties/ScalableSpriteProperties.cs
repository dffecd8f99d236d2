/*
 * Copies horizontal and vertical scale factors between this property set and a scalable sprite
 * target, on top of the base sprite property push and pull.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI.Properties
{
    class ScalableSpriteProperties : GuiSpriteProperties
    {
        public float ScaleX = 1.0f;
        public float ScaleY = 1.0f;

        /// <summary>
        /// Is null when Target is not a GuiSpriteScalable, so OnPush and OnPull then throw on the
        /// scale access.
        /// </summary>
        public GuiSpriteScalable ScalableSprite { get { return this.Target as GuiSpriteScalable; } }

        protected override void OnPush()
        {
            // The base push runs first, so the scale values are written after the inherited sprite
            // properties.
            base.OnPush();
            this.ScalableSprite.ScaleX = this.ScaleX;
            this.ScalableSprite.ScaleY = this.ScaleY;
        }

        protected override void OnPull()
        {
            base.OnPull();
            this.ScaleX = this.ScalableSprite.ScaleX;
            this.ScaleY = this.ScalableSprite.ScaleY;
        }
    }
}

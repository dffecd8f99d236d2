/*
 * A ScriptableObject asset that holds GUI camera settings, layer mask, render target rectangle,
 * reference resolution and a font list, with a lookup of fonts by name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI.Properties
{
    public class GlobalGuiSettings : ScriptableObject
    {
        [Serializable]
        public class CameraSettings
        {
            public string Name = "Default Camera";
            public string Tag = "Default";
            public LayerMask CullingMask;
            public int Depth;
        }

        public CameraSettings GuiCameraSettings;
        public LayerMask GuiLayerMask;
        public Rect RenderTargetRect;
        public int ReferenceWidth = 1920;
        public int ReferenceHeight = 1080;
        public List<GuiFont> Fonts = new List<GuiFont>();

        /// <summary>
        /// Returns the first font whose Name matches exactly, or the first list entry if none
        /// match; an empty Fonts list makes Fonts[0] throw ArgumentOutOfRangeException.
        /// </summary>
        public GuiFont GetFont(string name)
        {
            foreach (var font in this.Fonts)
                if (font.Name == name)
                    return font;

            return this.Fonts[0];
        }
    }
}

// Stand-in for the Unity engine: LayerMask, a 32-bit layer mask, and the table of layer names.
using System;

namespace UnityEngine
{
    public struct LayerMask
    {
        /// <summary>
        /// The layer names of this stand-in. Unity's built-in layers, then the user layers the
        /// game asks for by name (in Unity they come from the project's tag manager settings,
        /// which are not part of the scripts; numbered here from 8, the first user layer).
        /// </summary>
        private static readonly string[] s_LayerNames = CreateLayerNames();

        private int m_Mask;

        public int value
        {
            get { return m_Mask; }
            set { m_Mask = value; }
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask.m_Mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }

        /// <summary>The layer index for a name, or -1 when no layer has that name.</summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            return Array.IndexOf(s_LayerNames, layerName);
        }

        /// <summary>The name of a layer, or "" for an unnamed layer.</summary>
        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer >= s_LayerNames.Length || s_LayerNames[layer] == null)
            {
                return "";
            }
            return s_LayerNames[layer];
        }

        private static string[] CreateLayerNames()
        {
            string[] names = new string[32];
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            names[8] = "Asset Picking";
            names[9] = "Movement Picking";
            names[10] = "Groundtype";
            names[11] = "Gui";
            return names;
        }
    }
}

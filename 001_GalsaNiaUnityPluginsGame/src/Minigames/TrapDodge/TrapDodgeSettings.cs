using UnityEngine;
using System.Collections.Generic;


namespace GalsaNia.UnityPlugins.Game.Minigames.TrapDodge
{
/// <summary>
/// Editor-side board settings; tile sizes are in pixels and the offsets shift the whole grid.
/// </summary>
public class TrapDodgeSettings :ScriptableObject
{
    public int OffsetX =0;
    public int OffsetY =0;
    public int TileWidth=110;
    public int TileHeight=110;

    [System.Serializable]
    public class TileState
    {
        public Texture Texture;
        public string Name="Default";
    }

    /// <summary>
    /// Textures for tile states, looked up by Name, so entries should keep distinct names.
    /// </summary>
    public List<TileState> StateTextures =new List<TileState>();
}
}

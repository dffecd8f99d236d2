/*
 * Lets a board context decide whether a given marble may currently be picked.
 */
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.SceneObjects;

namespace GalsaNia.UnityPlugins.Game.Minigames.PickingStones
{
	using UnityEngine;

    public interface INimBoardContext
    {
        bool IsPickable(GuiMarble marble);
    }
}

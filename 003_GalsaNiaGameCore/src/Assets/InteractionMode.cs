namespace GalsaNia.Game.Core.Assets
{
    /// <summary>
    /// What a click on an item does; the views pick their cursor or icon by it.
    /// </summary>
    public enum InteractionMode
    {
        None,
        Examine,
        Take,
        Use,
        UsedBy,
        Talk,
        Enter,
        Leave,
        HAND_EXAMINE,
        HAND_TAKE,
        HAND_USE_ITEM,
        KANYE_TALK,
        VOID_LEAVE,
        DEFAULT,
        PickUp,
        Direct
    }
}

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Former navigation mesh switch; does nothing now.
    /// </summary>
    public class NavMeshAction : SeqAction
    {
    }
}

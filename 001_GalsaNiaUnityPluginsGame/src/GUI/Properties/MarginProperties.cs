using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI.Properties {

  /// <summary>
  /// This class contains all the properties included in <see cref="Margin" />.
  /// </summary>
  public class MarginProperties : GuiProperties {

    /// <summary>
    /// GetType the target as a <see cref="Margin" />, null if something else.
    /// </summary>
    public Margin Margin { get { return Target as Margin; } }

    /// <summary>
    /// The space on the left side of a <see cref="Margin" />.
    /// </summary>
    public int Left = 0;
    /// <summary>
    /// The space on the right side of a <see cref="Margin" />.
    /// </summary>
    public int Right = 0;
    /// <summary>
    /// The space on the top side of a <see cref="Margin" />.
    /// </summary>
    public int Top = 0;
    /// <summary>
    /// The space on the bottom side of a <see cref="Margin" />.
    /// </summary>
    public int Bottom = 0;

    /// <summary>
    /// The base operation will push all the values of the target to this property,
    /// overwriting all the values.
    /// </summary>
    protected override void OnPush() {
      // Margin has no base values to push, so only these four sides are copied; Margin is null if
      // Target is another type, and these lines would then throw.
      Margin.Left = Left;
      Margin.Right = Right;
      Margin.Top = Top;
      Margin.Bottom = Bottom;
    }

    /// <summary>
    /// The base operation will pull all the values of this property to the target,
    /// overwriting all the values.
    /// </summary>
    protected override void OnPull() {
      Left = Margin.Left;
      Right = Margin.Right;
      Top = Margin.Top;
      Bottom = Margin.Bottom;
    }
  }
}

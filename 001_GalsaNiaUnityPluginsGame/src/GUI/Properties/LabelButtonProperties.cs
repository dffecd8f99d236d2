using UnityEngine;
using GalsaNia.UnityPlugins.Game.GUI;
using Container = GalsaNia.UnityPlugins.Game.GUI.Container;

namespace GalsaNia.UnityPlugins.Game.GUI.Properties {

  /// <summary>
  /// This class contains all the properties included in <see cref="LabelButton" />.
  /// </summary>
  internal class LabelButtonProperties : LabelProperties {

    /// <summary>
    /// GetType the target as a <see cref="LabelButton" />, null if something else.
    /// </summary>
    public LabelButton LabelButton { get { return Target as LabelButton; } }

    /// <summary>
    /// The colors for all the states of the button.
    /// </summary>
    public Color[] Colors;

    /// <summary>
    /// The base operation will push all the values of the target to this property,
    /// overwriting all the values.
    /// </summary>
    protected override void OnPush() {
      base.OnPush();
      // The array reference is shared rather than copied, so editing elements through either side
      // changes both; a null array is passed through as it is.
      LabelButton.Colors = Colors;
    }

    /// <summary>
    /// The base operation will pull all the values of this property to the target,
    /// overwriting all the values.
    /// </summary>
    protected override void OnPull() {
      base.OnPull();
      // The same shared reference is kept on pull.
      Colors = LabelButton.Colors;
    }
  }
}

using UnityEngine;
using GalsaNia.UnityPlugins.Game.GUI;
using Container = GalsaNia.UnityPlugins.Game.GUI.Container;

namespace GalsaNia.UnityPlugins.Game.GUI.Properties {
  /// <summary>
  /// This class contains all the properties included in <see cref="ImageLabel" />.
  /// </summary>
  internal class ImageLabelProperties : LabelProperties {
  }
}

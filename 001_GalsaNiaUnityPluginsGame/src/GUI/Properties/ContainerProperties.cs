using UnityEngine;
using GalsaNia.UnityPlugins.Game.GUI;
using Container = GalsaNia.UnityPlugins.Game.GUI.Container;

namespace GalsaNia.UnityPlugins.Game.GUI.Properties {

  /// <summary>
  /// This class contains all the properties included in <see cref="Container" />.
  /// </summary>
  public class ContainerProperties : GuiProperties {

    /// <summary>
    /// GetType the target as a <see cref="Container" />, null if something else.
    /// </summary>
    public Container Container { get { return Target as Container; } }

    /// <summary>
    /// The globale x position.
    /// </summary>
    public int X = 0;
    /// <summary>
    /// The global y position.
    /// </summary>
    public int Y = 0;
    /// <summary>
    /// The width of this <see cref="Container" />.
    /// </summary>
    public int Width = 100;
    /// <summary>
    /// The height of this <see cref="Container" />.
    /// </summary>
    public int Height = 100;

    /// <summary>
    /// If vertical origin.
    /// </summary>
    public Container.VerticalAlignment VerticalOrigin = Container.VerticalAlignment.Top;
    /// <summary>
    /// If horizontal origin.
    /// </summary>
    public Container.HorizontalAlignment HorizontalOrigin = Container.HorizontalAlignment.Left;
    /// <summary>
    /// If vertical anchor.
    /// </summary>
    public Container.VerticalAlignment VerticalAnchor = Container.VerticalAlignment.Top;
    /// <summary>
    /// If horizontal anchor.
    /// </summary>
    public Container.HorizontalAlignment HorizontalAnchor = Container.HorizontalAlignment.Left;

    /// <summary>
    /// The base operation will push all the values of the target to this property,
    /// overwriting all the values.
    /// </summary>
    protected override void OnPush() {
      // Push copies this object's fields onto the target, so the summary's direction is reversed;
      // Container is null when Target is not a Container, and the first line would then throw.
      Container.X = X;
      Container.Y = Y;
      Container.Width = Width;
      Container.Height = Height;
      
      // All four alignment values are written here, so a target that was configured elsewhere
      // loses its own origin and anchor settings.
      Container.VOrigin = VerticalOrigin;
      Container.HOrigin = HorizontalOrigin;
      Container.VAnchor = VerticalAnchor;
      Container.HAnchor = HorizontalAnchor;
    }

    /// <summary>
    /// The base operation will pull all the values of this property to the target,
    /// overwriting all the values.
    /// </summary>
    protected override void OnPull() {
      // Pull reads the target into these fields; anchors are read before origins here, which is
      // the reverse of push, but each field is independent so the order does not matter.
      X = Container.X;
      Y = Container.Y;
      Width = Container.Width;
      Height = Container.Height;
      VerticalAnchor = Container.VAnchor;
      HorizontalAnchor = Container.HAnchor;
      VerticalOrigin = Container.VOrigin;
      HorizontalOrigin = Container.HOrigin;
    }
  }
}

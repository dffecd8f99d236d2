using UnityEngine;
using GalsaNia.UnityPlugins.Game.GUI;
using Container = GalsaNia.UnityPlugins.Game.GUI.Container;

namespace GalsaNia.UnityPlugins.Game.GUI.Properties {

  /// <summary>
  /// This class contains all the properties included in <see cref="Drawable" />.
  /// </summary>
  public abstract class DrawableProperties : ContainerProperties {

    /// <summary>
    /// GetType the target as a <see cref="Drawable" />, null if something else.
    /// </summary>
    public Drawable Drawable { get { return Target as Drawable; } }

    /// <summary>
    /// If the element is visible.
    /// </summary>
    public bool Visible = true;
    /// <summary>
    /// If the element is pickable.
    /// </summary>
    public bool Pickable = true;
    /// <summary>
    /// The color of the primitive that is drawn.
    /// </summary>
    public Color Color = Color.white;
    /// <summary>
    /// The z-depth of the <see cref="Drawable" />.
    /// </summary>
    public int ZDepth = 0;

    /// <summary>
    /// The base operation will push all the values of the target to this property,
    /// overwriting all the values.
    /// </summary>
    protected override void OnPush() {
      // The container fields go first, so Drawable is only touched after the base has already
      // required Target to be a Container.
      base.OnPush();

      // Drawable is null when Target is a Container but not a Drawable, and these lines would then
      // throw.
      Drawable.Visible = this.Visible;
      Drawable.Pickable = this.Pickable;
      Drawable.Color = this.Color;
      Drawable.ZDepth = this.ZDepth;
    }

    /// <summary>
    /// The base operation will pull all the values of this property to the target,
    /// overwriting all the values.
    /// </summary>
    protected override void OnPull() {
      base.OnPull();

      // Pull mirrors push field for field, so adding a field to one side means adding it to the
      // other.
      Visible = Drawable.Visible;
      Pickable = Drawable.Pickable;
      Color = Drawable.Color;
      ZDepth = Drawable.ZDepth;
    }
  }
}

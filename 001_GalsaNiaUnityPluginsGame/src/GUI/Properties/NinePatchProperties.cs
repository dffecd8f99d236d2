using UnityEngine;
using GalsaNia.UnityPlugins.Game.GUI;
using Container = GalsaNia.UnityPlugins.Game.GUI.Container;

namespace GalsaNia.UnityPlugins.Game.GUI.Properties {

  /// <summary>
  /// This class contains all the properties included in <see cref="NinePatch" />.
  /// </summary>
  internal class NinePatchProperties : DrawableProperties {

    /// <summary>
    /// GetType the target as a <see cref="NinePatch" />, null if something else.
    /// </summary>
    public NinePatch Patch { get { return Target as NinePatch; } }

    /// <summary>
    /// The <see cref="Texture2D" /> to be used.
    /// </summary>
    public Texture Texture;

    /// <summary>
    /// The margin at the left side of the nine patch.
    /// </summary>
    public int MarginLeft = 10;

    /// <summary>
    /// The margin at the right side of the nine patch.
    /// </summary>
    public int MarginRight = 10;

    /// <summary>
    /// The margin at the top side of the nine patch.
    /// </summary>
    public int MarginTop = 10;

    /// <summary>
    /// The margin at the bottom side of the nine patch.
    /// </summary>
    public int MarginBottom = 10;

    /// <summary>
    /// The source region.
    /// Default: 0, 0, 1, 1.
    /// </summary>
    public Rect SourceRegion = new Rect(0, 0, 1, 1);

    /// <summary>
    /// The amounth of saturation applied to this <see cref="NinePatch" />,
    /// Defaults to 1.
    /// </summary>
    public float Saturation = 1.0f;

    /// <summary>
    /// The base operation will push all the values of the target to this property,
    /// overwriting all the values.
    /// </summary>
    protected override void OnPush() {
      base.OnPush();

      // Texture is stored on the target as TextureAtlas; the names differ between the two sides.
      Patch.SourceRegion = this.SourceRegion;
      Patch.TextureAtlas = this.Texture;
      Patch.Saturation = this.Saturation;
      Patch.MarginLeft = this.MarginLeft;
      Patch.MarginRight = this.MarginRight;
      Patch.MarginTop = this.MarginTop;
      Patch.MarginBottom = this.MarginBottom;
    }

    /// <summary>
    /// The base operation will pull all the values of this property to the target,
    /// overwriting all the values.
    /// </summary>
    protected override void OnPull() {
      base.OnPull();

      // Saturation is read back from the patch and then immediately written to it again, which
      // changes nothing.
      SourceRegion = Patch.SourceRegion;
      Texture = Patch.TextureAtlas;
      Saturation = Patch.Saturation;
      Patch.Saturation = Saturation;

      // The margins are copied one by one; they are separate from the four sides kept by
      // MarginProperties.
      MarginLeft = Patch.MarginLeft;
      MarginRight = Patch.MarginRight;
      MarginTop = Patch.MarginTop;
      MarginBottom = Patch.MarginBottom;
    }
  }
}

using UnityEngine;
using GalsaNia.UnityPlugins.Game.GUI;
using Container = GalsaNia.UnityPlugins.Game.GUI.Container;

namespace GalsaNia.UnityPlugins.Game.GUI.Properties {

  /// <summary>
  /// This class contains all the properties included in <see cref="Label" />.
  /// </summary>
  internal class LabelProperties : DrawableProperties {

    /// <summary>
    /// GetType the target as a <see cref="Label" />, null if something else.
    /// </summary>
    public Label Label { get { return Target as Label; } }

    /// <summary>
    /// The text to display.
    /// </summary>
    public string Text = "TestCaSe";

    /// <summary>
    /// The key used to lookup the display text in the localization.
    /// </summary>
    public string LocaKey;

    /// <summary>
    /// The font name to be used for this <see cref="Label" />.
    /// </summary>
    public string FontName = "default";

    /// <summary>
    /// The font size.
    /// </summary>
    public int FontSize = 12;

    /// <summary>
    /// The line spacing in pixels (applies again FontSize).
    /// </summary>
    public int LineSpacing = -1;

    /// <summary>
    /// The spacing in pixels.
    /// </summary>
    public float Spacing;
    /// <summary>
    /// If to fade or change.
    /// </summary>
    public bool FadeColor;

    /// <summary>
    /// The inital text color.
    /// </summary>
    public Color TextColor = new Color(1, 1, 1);
    /// <summary>
    /// The color after the selection changes.
    /// </summary>
    public Color HighTextColor = new Color(1, 1, 1);

    /// <summary>
    /// The base operation will push all the values of the target to this property,
    /// overwriting all the values.
    /// </summary>
    protected override void OnPush() {
      base.OnPush();

      // Label.Color receives TextColor, not the Color field, so after base.OnPush has set
      // Drawable.Color this line overwrites it with the text color.
      Label.FontSize = FontSize;
      Label.Spacing = Spacing;
      Label.Text = Text;
      Label.LocaKey = LocaKey;
      // Because of this overwrite, the inherited Color field has no lasting effect on a Label
      // target.
      Label.Color = TextColor;
      Label.HighColor = HighTextColor;
      Label.FontName = FontName;
      Label.LineSpacing = LineSpacing;
    }

    /// <summary>
    /// The base operation will pull all the values of this property to the target,
    /// overwriting all the values.
    /// </summary>
    protected override void OnPull() {
      base.OnPull();

      // On pull, the base has already set Color from Drawable.Color; TextColor is then read from
      // the same property, so after a pull both fields hold the same value.
      FontSize = Label.FontSize;
      Spacing = Label.Spacing;
      Text = Label.Text;
      LocaKey = Label.LocaKey;
      TextColor = Label.Color;
      HighTextColor = Label.HighColor;
      FontName = Label.FontName;
      LineSpacing = Label.LineSpacing;
    }
  }
}

using System.Collections.Generic;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI.Properties {

  /// <summary>
  /// This class is used as a scriptable object to represent the font override.
  /// </summary>
  public class FontOverride : ScriptableObject {

    /// <summary>
    /// A list containing a <see cref="GuiFont" /> for every language.
    /// </summary>
    public List<GuiFont> Fonts = new List<GuiFont>();

    /// <summary>
    /// Gets a font by name.
    /// </summary>
    /// <param name="name">The name of the font</param>
    /// <returns>The found font, null if not found</returns>
    public GuiFont GetFont(string name) {
      // This is a linear scan that returns the first match, so with duplicate names the earlier
      // list entry wins; a null name only matches a font whose Name is null.
      foreach (GuiFont font in Fonts) {
        if (font.Name == name) { return font; }
      }
      return null;
    }
  }
}

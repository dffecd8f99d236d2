/*
 * Puts floating, word-wrapped speech labels on screen for spoken-text assets, placed either above
 * a scene character's focus point or at a fractional screen position. Each label is stored under
 * its asset id until ClearSpokenText removes and destroys it, and Show and Hide switch every
 * stored label at once. Init must run first, because the offset and font size come from the
 * settings it loads.
 */
using System.Collections.Generic;
using System.Linq;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.View.InGame
{
  using GalsaNia.Game.Core.Assets;
  using GalsaNia.UnityPlugins.Game.View.Properties;

  public class SpokenTextView : AbstractScreenView
  {
    private SpokenTextSettings _settings;

    private Dictionary<string, BorderedLabel> _spokenTexts = new Dictionary<string, BorderedLabel>();

    // CONSTRUCTOR

    public SpokenTextView(GuiElementFactory guiElementFactory, GuiSystem guiSystem)
      : base(guiElementFactory, guiSystem)
    {
    }

    // ABSTRACT SCREEN VIEW

    /// <summary>
    /// Initialize this instance.
    /// </summary>
    public override void Init()
    {
      _settings = GuiSystem.LoadGlobalSettings<SpokenTextSettings>(this.Name + "/Settings");
    }

    /// <summary>
    /// Wrap width is 60% of the safe-frame width, so a 1920-pixel-wide safe frame gives 1152.
    /// </summary>
    public int WordWrapWidth
    {
      get
      {
        return (int)( .6f * this.GuiSystem.SafeFrame.ScreenRect.width );
      }
    }

    public void ShowSpokenText(SpokenTextAsset asset)
    {
      var sceneCharacter = this.GuiSystem.Application.SceneManager.GetCharacter(asset.Speaker.AssetId);
      // A speaker that is not in the scene shows no label and logs nothing.
      if ( sceneCharacter != null )
      {
        var focus = sceneCharacter.GetFocusTransform();
        if ( focus != null )
        {
          // The focus point is lifted by Offset world units along the world up axis before it is
          // projected, so the label sits above the character.
          Vector2 screenpos = this.GuiSystem.WorldToScreenPosition(focus.position + Vector3.up * _settings.Offset);
          this.CreateLabel(asset, screenpos);
        }
        else
        {
          Debug.LogWarning(string.Format("[{0}] Character [{1}] focus tranform missing", this.GetType().Name, sceneCharacter.Identifier.AssetId));
        }
      }
    }

    public void ShowSpokenText(SpokenTextAsset asset, float x, float y)
    {
      // The x and y values are fractions of the screen size, so (0.5, 0.25) on a 1280x720 screen
      // gives (640, 180).
      Vector2 screenpos = new Vector2(x * GuiSystem.Screen.Width, y * GuiSystem.Screen.Height);
      this.CreateLabel(asset, screenpos, GUI.Container.VerticalAlignment.Center);
    }

    private void CreateLabel(SpokenTextAsset asset, Vector2 screenpos, GalsaNia.UnityPlugins.Game.GUI.Container.VerticalAlignment valign = GUI.Container.VerticalAlignment.Bottom)
    {
      var character = (asset.Speaker.ReferencedAsset as Character);

      var text = this.Localize(asset);

      var label = this.GuiElementFactory.Create<BorderedLabel>(string.Format(Name + "/SpokenText", asset.Id), this.GuiSystem.Screen);
      label.ChunkProvider = GuiElementFactory.CreateChunkProviderForLabel(label);
      label.WordWrapWidth = this.WordWrapWidth;
      label.WordWrapMode = GlyphMesh.WrapMode.Block;
      label.Text = text;
      label.X = Mathf.RoundToInt(screenpos.x);
      label.Y = Mathf.RoundToInt(screenpos.y);
      label.Color = character.SpeechColor.ToUnityColor();
      label.HighColor = label.Color + Color.white * 0.25f;
      label.ZDepth = GuiSystem.LayerToZDepth(GalsaNia.UnityPlugins.Game.ApplicationComponents.GuiSystem.Layer.Text);
      label.Visible = true;
      label.Pickable = false;
      label.Substantial = false;
      // For example, a FontSize of 24 with a text scale of 1.25 gives 30, with fractions floored.
      label.FontSize = Mathf.FloorToInt(_settings.FontSize * this.GuiSystem.Application.TextScale);
      label.FontName = "shadow";

      label.HOrigin = GUI.Container.HorizontalAlignment.Center;
      label.VOrigin = valign;

      // This runs after text, wrap and font are set, so the label's size is final when it is
      // fitted into the safe frame against the visible rectangles.
      Utilities.ClampAndAvoid(label, this.GuiSystem.SafeFrame.ScreenRect, Utilities.GetAllVisibleRects(this.GuiSystem.Screen).ToArray());
      // Dictionary.Add throws if this asset id is already shown, so clear the old label before
      // showing the same asset again.
      _spokenTexts.Add(asset.Id, label);
    }

    public void ClearSpokenText(SpokenTextAsset asset)
    {
      if (_spokenTexts.ContainsKey(asset.Id))
      {
        var label = _spokenTexts[asset.Id];
        // The entry is removed before Destroy, so the dictionary never holds a destroyed label.
        _spokenTexts.Remove(asset.Id);
        this.GuiElementFactory.Destroy(label, false);
      }
    }

    public override void Show()
    {
      foreach (var key in _spokenTexts.Keys)
      {
        _spokenTexts[key].Show(true);
      }
    }

    public override void Hide()
    {
      foreach (var key in _spokenTexts.Keys)
      {
        _spokenTexts[key].Hide(true);
      }
    }
  }
}

namespace GalsaNia.UnityPlugins.Game.View.InGame
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using GalsaNia.Game.Core.Assets;
    using GalsaNia.Game.Core.Assets.Pools;
    using GalsaNia.Game.Core.Game;
    using GalsaNia.UnityPlugins.Game.ApplicationComponents;
    using static GalsaNia.UnityPlugins.Game.ApplicationComponents.Config;
    using GalsaNia.UnityPlugins.Game.Behaviours.Gui;
    using GalsaNia.UnityPlugins.Game.GUI;
    using GalsaNia.UnityPlugins.Game.GUI.Markup;
    using GalsaNia.UnityPlugins.Game.View.Properties;

    /// <summary>
    /// OnScreenTextView for texts displayed on the stage.
    /// </summary>
    public class OnScreenTextView : AbstractScreenView, IGuiMarkupResourceProvider
    {
        /// <summary>
        /// Holds the settings to use.
        /// </summary>
        private OnScreenTextSettings _settings;

        /// <summary>
        /// Holds the texts currently shown.
        /// </summary>
        private Dictionary<string, AbstractGuiElement> _texts = new Dictionary<string, AbstractGuiElement>();

        /// <summary>
        /// Holds the parser to use.
        /// </summary>
        private GuiMarkupParser _parser;

        /// <summary>
        /// Initializes a new instance of the <see cref="OnScreenTextView" /> class.
        /// </summary>
        /// <param name="guiElementFactory">The gui element factory.</param>
        /// <param name="guiSystem">The system.</param>
        public OnScreenTextView(GuiElementFactory guiElementFactory, GuiSystem guiSystem)
            : base(guiElementFactory, guiSystem)
        {
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override void Init()
        {
            // The settings path comes from the view's name. For example, Name "OnScreenTextView"
            // loads "OnScreenTextView/Settings".
            _settings = GuiSystem.LoadGlobalSettings<OnScreenTextSettings>(Name + "/Settings");
            // The parser gets this view as its resource provider, so styles and textures in markup
            // resolve through GetTextStyle, GetTexture and GetResource.
            _parser = CreateMarkupParser(this);
        }

        /// <summary>
        /// Called when the game context changed.
        /// </summary>
        /// <param name="oldContext">The current context.</param>
        /// <param name="newContext">The new context.</param>
        /// <param name="oldControl">The current game control.</param>
        /// <param name="newControl">The game control.</param>
        public override void OnGameContextChanged(GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
        {
            base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);
            // Clear runs before restoring, so no text from the previous context survives. It also
            // runs when newContext is null, which leaves the view empty.
            Clear();

            if (newContext != null)
            {
                // Persistent texts are restored with an empty target screen, so they always land
                // on GuiSystem.Screen. Ids the pool no longer resolves are skipped.
                foreach (var texts in newContext.GameState.GetPersistentOnScreenTexts())
                {
                    TextAsset text = PoolManager.Instance.GetPool<TextPool>().GetTypedAssetById(texts.assetId);
                    if (text != null)
                    {
                        Add(texts.assetId, text, texts.x, texts.y, string.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Shows this instance.
        /// </summary>
        public override void Show()
        {
            // Only Container entries get show effects. Plain labels keep whatever visibility they
            // already have.
            foreach (var container in _texts.Values)
            {
                if (container is Container)
                {
                    (container as Container).Show(true);
                }
            }
        }

        /// <summary>
        /// Hides this instance.
        /// </summary>
        public override void Hide()
        {
            foreach (var container in _texts.Values)
            {
                if (container is Container)
                {
                    (container as Container).Hide(true);
                }
            }
        }

        /// <summary>
        /// Removes all texts.
        /// </summary>
        public void Clear()
        {
            // Hide runs before Destroy so containers start their hide before they are torn down.
            Hide();
            foreach (var container in _texts.Values)
            {
                GuiElementFactory.Destroy(container, true);
            }

            _texts.Clear();
        }

        /// <summary>
        /// Adds the specified id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="textAsset">The text asset.</param>
        /// <param name="x">The x value.</param>
        /// <param name="y">The y value.</param>
        /// <param name="targetScreen">The target screen.</param>
        public void Add(string id, TextAsset textAsset, float x, float y, string targetScreen, object[] values = null)
        {
            // A null or already used id is ignored without notice. The first text under an id
            // stays until Remove frees the id.
            if (id == null || _texts.ContainsKey(id))
            {
                return;
            }

            var target = GetTargetScreen(targetScreen);
            string text = this.Localize(textAsset);

            if (values != null)
            {
                // Placeholders such as {0} are filled after localization. A localized text with
                // stray braces makes string.Format throw when values are given.
                text = string.Format(text, values);
            }

            // Markup text ignores x and y. Its placement comes entirely from the markup.
            if (_parser.IsMarkup(text))
            {
                var child = _parser.CreateFromMarkup(text, target);

                var container = child as Container;
                if (container != null)
                {
                    container.Show(false);
                }

                _texts.Add(id, child);
            }
            else
            {
                // Label name example: Name "OnScreenTextView" and id "hint" give
                // "OnScreenTextView/Label(hint)".
                _texts.Add(id, CreateDefaultLabel(text, x, y, string.Format("{0}/Label({1})", this.Name, id), target));
            }
        }

        private AbstractGuiElement GetTargetScreen(string id)
        {
            if (!string.IsNullOrEmpty(id))
            {
                // Every call scans all GuiScreen objects, and the first with an equal Identifier
                // wins. An empty or unknown id falls back to the main screen.
                GuiScreen[] screens = UnityEngine.Object.FindObjectsOfType<GuiScreen>();
                var match = screens.FirstOrDefault(s => s.Identifier.Equals(id));
                if (match != null)
                {
                    return match.Screen;
                }
            }

            return GuiSystem.Screen;
        }

        private AbstractGuiElement CreateDefaultLabel(string text, float x, float y, string name, AbstractGuiElement parent)
        {
            var label = GuiElementFactory.Create<Label>(name, parent);
            label.ChunkProvider = GuiElementFactory.CreateChunkProviderForLabel(label);
            // Font size is floored after scaling. For example, 20 * 1.1 gives 22 and 20 * 1.25
            // gives 25.
            label.FontSize = UnityEngine.Mathf.FloorToInt(_settings.DefaultFontSize * GuiSystem.Application.TextScale);
            label.Color = UnityEngine.Color.white;
            label.HOrigin = Container.HorizontalAlignment.Center;
            label.VOrigin = Container.VerticalAlignment.Center;
            // x and y are fractions of the parent rect. For example, x 0.5 on a width of 800 gives
            // 400.
            label.X = UnityEngine.Mathf.RoundToInt(x * parent.ScreenRect.width);
            label.Y = UnityEngine.Mathf.RoundToInt(y * parent.ScreenRect.height);
            label.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Text);
            label.Text = text;
            label.Substantial = false;

            // On the main screen the position is recomputed against the safe frame with truncation
            // instead of rounding. The label is then wrapped and moved away from visible rects.
            if (GuiSystem.Screen == parent)
            {
                label.X = (int)(x * GuiSystem.SafeFrame.ScreenRect.width);
                label.Y = (int)(y * GuiSystem.SafeFrame.ScreenRect.height);
                label.WordWrapMode = GlyphMesh.WrapMode.Block;
                // MaxWidth is a fraction of the screen width. For example, 0.4 of 1920 gives a
                // wrap width of 768.
                label.WordWrapWidth = UnityEngine.Mathf.RoundToInt(GuiSystem.Screen.Width * _settings.MaxWidth);
                Utilities.ClampAndAvoid(label, GuiSystem.SafeFrame.ScreenRect, Utilities.GetAllVisibleRects(GuiSystem.Screen));
            }

            return label;
        }

        /// <summary>
        /// Removes a text identified by the specified id.
        /// </summary>
        /// <param name="id">The id.</param>
        public void Remove(string id)
        {
            // Unknown ids are ignored.
            if (!_texts.ContainsKey(id))
            {
                return;
            }

            var container = _texts[id] as Container;
            if (container != null)
            {
                container.Hide(false);
            }

            GuiElementFactory.Destroy(_texts[id], false);
            _texts.Remove(id);
        }

        /// <summary>
        /// Gets the text style identified by the specified name.
        /// </summary>
        /// <param name="styleName">The name of the style.</param>
        /// <returns>A text style, or null if it does not exist.</returns>
        public TextStyle GetTextStyle(string styleName)
        {
            // Returns the first style whose name matches, or null if none does.
            return _settings.Styles.Where(entry => entry.Name == styleName).FirstOrDefault();
        }

        /// <summary>
        /// Gets the a texture by the specified name.
        /// </summary>
        /// <param name="name">The name of the texture.</param>
        /// <returns></returns>
        public UnityEngine.Texture GetTexture(string name)
        {
            // Textures and resources are looked up under "Choices/". For example, "arrow" loads
            // "Choices/arrow".
            return this.LoadResource<UnityEngine.Texture>("Choices/" + name);
        }

        /// <summary>
        /// Gets a resource by the specified name.
        /// </summary>
        /// <typeparam name="T">The type of the object.</typeparam>
        /// <param name="id">The id of the resource.</param>
        /// <returns>A UnityEngine object.</returns>
        public T GetResource<T>(string id) where T : UnityEngine.Object
        {
            return this.LoadResource<T>("Choices/" + id);
        }

        /// <summary>
        /// Gets a event handler for clicked events.
        /// </summary>
        /// <returns>An event handler.</returns>
        /// <remarks>Used for choices.</remarks>
        public EventHandler GetClickedEventHandeler()
        {
            // Markup in this view cannot use click or pick handlers. Asking for one throws
            // NotSupportedException.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets a event handler for picked events.
        /// </summary>
        /// <returns>An event handler.</returns>
        /// <remarks>Used for choices.</remarks>
        public EventHandler<GalsaNia.Game.Core.Util.EventArguments.ItemEventArgs<bool>> GetPickedEventHandeler()
        {
            throw new NotSupportedException();
        }
    }
}

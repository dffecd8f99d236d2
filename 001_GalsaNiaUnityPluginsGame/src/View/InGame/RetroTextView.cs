namespace GalsaNia.UnityPlugins.Game.View.InGame
{
	using System.Collections;
	using System.Collections.Generic;
	using GalsaNia.Game.Core.Assets;
	using GalsaNia.UnityPlugins.Game.ApplicationComponents;
	using GalsaNia.UnityPlugins.Game.GUI;
	using GalsaNia.UnityPlugins.Game.Util;
	using GalsaNia.UnityPlugins.Game.View.Properties;
	using UnityEngine;

    /// <summary>
    /// Shows spoken lines as stacked labels typed out one character at a time, dropping the oldest
    /// lines once the stack grows too tall.
    /// </summary>
    public class RetroTextView : AbstractScreenView
    {
        private const int LABEL_SPACE = 5;

        private SpokenTextSettings _settings;
        private Queue<Label> _labels;
        private Label _currentLabel = null;

        public RetroTextView(GuiElementFactory guiElementFactory, GuiSystem guiSystem)
            : base(guiElementFactory, guiSystem)
        {
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override void Init()
        {
            // This view shares its settings with the spoken text view.
            _settings = GuiSystem.LoadGlobalSettings<SpokenTextSettings>("SpokenTextView/Settings");
            _labels = new Queue<Label>();
        }

        /// <summary>
        /// Shows this instance.
        /// </summary>
        public override void Show()
        {
            foreach (var label in _labels)
            {
                label.Show(false);
            }
        }

        /// <summary>
        /// Hides this instance.
        /// </summary>
        public override void Hide()
        {
            foreach (var label in _labels)
            {
                label.Hide(false);
            }
        }

        /// <summary>
        /// Called when the scene gets changed.
        /// </summary>
        /// <param name="request">Information about the scene change.</param>
        /// <param name="actions">
        /// The scene change actions that control the scene change.
        /// </param>
        public override void OnSceneChangeRequested(UnityPlugins.Game.SceneChange.SceneChangeRequest request, UnityPlugins.Game.SceneChange.SceneChangeActions actions)
        {
            base.OnSceneChangeRequested(request, actions);
            foreach (var label in _labels)
            {
                GuiElementFactory.Destroy(label, false);
            }

            _labels.Clear();
            _currentLabel = null;
        }

        /// <summary>
        /// Shows the specified text.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="append">If set to <c>true</c>, the specified text should be appended to the currently displayed text.</param>
        /// <param name="onDone">The on done event.</param>
        internal void ShowText(SpokenTextAsset text, bool append, ApplicationActionCompleteCallback onDone)
        {
            // A new label is started unless appending to an existing one. Appended text is
            // separated by a single space.
            if (!append || _currentLabel == null)
            {
                _currentLabel = CreateLabel(text);
            }
            else
            {
                _currentLabel.Text += " ";
            }

            // Typing runs as a coroutine. onDone fires only after the whole text is typed.
            this.GuiElementFactory.Application.RunAsync(AsyncShowText(Localize(text), _currentLabel, onDone));
        }

        /// <summary>
        /// Asynchronously shows the text.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="label">The label.</param>
        /// <param name="onDone">The on done event.</param>
        /// <returns></returns>
        private IEnumerator AsyncShowText(string text, Label label, ApplicationActionCompleteCallback onDone)
        {
            for (int i = 0; i < text.Length; ++i)
            {
                label.Text += text[i];
                // 0.005 s per character: 200 characters take about 1 s plus a 0.5 s pause, though
                // a wait never ends before the next frame.
                yield return new WaitForSeconds(0.005f);
            }

            yield return new WaitForSeconds(0.5f);
            onDone.Invoke(ApplicationActionResult.Success);
        }

        /// <summary>
        /// Updates the label positions.
        /// </summary>
		private void UpdateLabels()
		{
			// Each pass drops the oldest label and restacks the rest from y 0 until the stack
			// fits.
			while (TotalHeight > MaxHeight)
			{
				GuiElementFactory.Destroy(_labels.Dequeue(), false);

				int y = 0;
				foreach (var label in _labels)
				{
					label.Y = y;
					y += label.Height;
					y += LABEL_SPACE;
				}
			}
		}

        /// <summary>
        /// Gets the total height of all labels.
        /// </summary>
        /// <value>The total height of all labels.</value>
        private int TotalHeight
        {
            get
            {
                int height = 0;
                foreach (var label in _labels)
                {
					height += label.Height;
					// The spacing is counted after every label, including the last. Heights 40 and
					// 30 total 80.
					height += LABEL_SPACE;
                }

                return height;
            }
        }

        /// <summary>
        /// Gets the max height.
        /// </summary>
        /// <value>The max height.</value>
        private int MaxHeight
        {
            get
            {
                // The stack may use 66% of the safe frame. A height of 1000 allows 660.
                return (int)(GuiSystem.SafeFrame.ScreenRect.height * 0.66f);
            }
        }

        /// <summary>
        /// Gets the width of the word wrap.
        /// </summary>
        /// <value>
        /// The width of the word wrap.
        /// </value>
        public int WordWrapWidth
        {
            get
            {
            	return (int)(0.6f * GuiSystem.SafeFrame.ScreenRect.width);
            }
        }

        /// <summary>
        /// Creates the label.
        /// </summary>
        /// <param name="asset">The asset.</param>
        /// <returns>A new label.</returns>
        private Label CreateLabel(SpokenTextAsset asset)
        {
			Character character = asset.Speaker.ReferencedAsset as Character;
            var label = GuiElementFactory.Create<BorderedLabel>(string.Format("SpokenTextView/SpokenText", asset.Id), GuiSystem.SafeFrame);
            // This label wraps at the full safe-frame width rather than WordWrapWidth.
            label.WordWrapWidth = (int)GuiSystem.SafeFrame.ScreenRect.width;
            label.WordWrapMode = GlyphMesh.WrapMode.Classic;
            int height = 0;

            foreach (var entry in _labels)
            {
                height += entry.Height;
				height += LABEL_SPACE;
            }

            label.X = 0;
            // The new label is placed directly below the existing stack.
            label.Y = height;
            label.Text = "";
            label.Color = character.SpeechColor.ToUnityColor();
            // The highlight color adds a quarter of white, so channels can exceed 1.
            label.HighColor = label.Color + Color.white * 0.25f;
            label.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Text);
            label.Visible = true;
            label.Pickable = false;
			label.FontSize = _settings.FontSize;
			label.FontName = "shadow";
            label.HOrigin = Container.HorizontalAlignment.Left;
            label.VOrigin = Container.VerticalAlignment.Top;
            _labels.Enqueue(label);
            // Trimming runs only when a label is created, while it is still empty.
            UpdateLabels();

            return label;
        }
	}
}

using System.Collections.Generic;
using GalsaNia.Game.Core.Events;
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Util;

namespace GalsaNia.Game.Core.Assets
{
    /// <summary>
    /// Offers dialog options to the player; the chosen option's id goes to the logic that
    /// started the dialog as "dialog.Select".
    /// </summary>
    public class DialogSystem : GameComponent
    {
        public delegate void DialogSystemActiveChanged(object sender, DialogSystemActiveChangedEventArgs e);

        public EventUtil<DialogSystemActiveChanged> ActiveChanged = new EventUtil<DialogSystemActiveChanged>();

        private readonly List<TextAsset> _options = new List<TextAsset>();
        private AssetLogic _receiver;

        public DialogSystem(GameContext context)
            : base(context)
        {
        }

        public bool IsActive { get; private set; }

        public IEnumerable<TextAsset> Options
        {
            get { return _options; }
        }

        /// <summary>
        /// Shows the options; a dialog already shown gets the new ones.
        /// </summary>
        public void Start(AssetLogic receiver, IEnumerable<TextAsset> options)
        {
            _receiver = receiver;
            _options.Clear();
            _options.AddRange(options);
            SetActive(true);
        }

        /// <summary>
        /// Ends the dialog and reports the option at that index; another index is ignored.
        /// </summary>
        public void SelectOption(int index)
        {
            if (!IsActive || index < 0 || index >= _options.Count)
            {
                GameCoreLogger.Log(GameCoreLogger.CoreLogLevel.Warning, "No dialog option " + index);
                return;
            }
            TextAsset option = _options[index];
            AssetLogic receiver = _receiver;
            Stop();
            Context.SendToLogic(receiver, "dialog.Select", option.Id);
        }

        /// <summary>
        /// Ends the dialog without a choice.
        /// </summary>
        public void Stop()
        {
            _receiver = null;
            _options.Clear();
            SetActive(false);
        }

        private void SetActive(bool active)
        {
            if (IsActive != active)
            {
                IsActive = active;
                ActiveChanged.Invoke(this, new DialogSystemActiveChangedEventArgs(active));
            }
        }
    }
}

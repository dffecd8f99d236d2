/*
 * Shows two bottom-left busy indicators in the busy GUI layer: a scroll for saving, and gears for
 * loading and installing. Callers report causes through Show and Hide, which are kept as bit
 * flags. The gears hide only once no loading-type cause remains. The scroll stays up for at least
 * three seconds and until Saving is hidden, which the countdown in OnUpdate enforces. Subclasses
 * can add their own indicator content through InitSaving and InitLoading.
 */
using System;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Effects;
using static GalsaNia.UnityPlugins.Game.GUI.Utilities;

namespace GalsaNia.UnityPlugins.Game.View
{
    [RequireApplicationComponent(typeof(GuiSystem))]
    public class BusyView : AbstractApplicationComponent
    {

        /// <summary>
        /// Bit flags, so several causes can be active at once; the values 1, 2, 16, 32 and 64 each
        /// use a distinct bit.
        /// </summary>
        [Flags]
        public enum Cause : int
        {
            None = 0,
            LoadingChapter = 1,
            LoadingScene = 2,
            Saving = 16,
            LoadingStorage = 32,
            Installing = 64
        }

        private Cause _causes = Cause.None;

        private SpriteAnimation _scroll;
        private SpriteAnimation _gears;

        private const float _minVisibleTime = 3f;
        /// <summary>
        /// -1 means no saving countdown is running; ShowSaving sets it to _minVisibleTime.
        /// </summary>
        private float _time = -1f;

        public BusyView(AbstractGameApplication application) : base(application)
        {
        }

        public override void Init()
        {
            InitScroll();
            InitGears();
            base.Init();
        }

        private void InitScroll()
        {
            _scroll = Application.GuiElementFactory.Create<SpriteAnimation>("BusyView/Scroll", Application.GuiSystem.SafeFrame);
            _scroll.ImageAtlas = Application.ResourceManager.GetImageAtlas("BusyView/scroll");

            _scroll.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Busy);
            _scroll.Width = 64;
            _scroll.Height = 64;
            _scroll.FramesPerSecond = 2;

            _scroll.AddShowEffect(EffectFactory.AlphaFadeIn(0.5f));
            _scroll.AddHideEffect(EffectFactory.AlphaFadeOut(0.5f));

            _scroll.Visible = false;
            _scroll.Pickable = false;
            _scroll.Substantial = false;

            Align.BottomLeft(_scroll);

            InitSaving(_scroll);
        }

        /// <summary>
        /// Use this function to create the saving indicator.
        /// </summary>
        /// <param name="parent">The parent drawable.</param>
        protected virtual void InitSaving(Drawable parent)
        {
        }

        private void InitGears()
        {
            _gears = Application.GuiElementFactory.Create<SpriteAnimation>("BusyView/Gears", Application.GuiSystem.SafeFrame);
            _gears.ImageAtlas = Application.ResourceManager.GetImageAtlas("BusyView/gears");

            _gears.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Busy);
            _gears.Width = 64;
            _gears.Height = 64;
            _gears.FramesPerSecond = 2;

            _gears.AddShowEffect(EffectFactory.AlphaFadeIn(0.5f));
            _gears.AddHideEffect(EffectFactory.AlphaFadeOut(0.5f));

            _gears.Visible = false;
            _gears.Pickable = false;
            _gears.Substantial = false;

            Align.BottomLeft(_gears);

            InitLoading(_gears);
        }

        /// <summary>
        /// Use this function to create the loading indicator.
        /// </summary>
        /// <param name="parent">The parent drawable.</param>
        protected virtual void InitLoading(Drawable parent)
        {
        }

        public override void OnUpdate()
        {
            // While no countdown runs, this returns before base.OnUpdate.
            if (_time == -1f)
            {
                return;
            }
            // The countdown subtracts GuiSystem.DeltaTime on each update. Once it reaches zero,
            // the scroll hides only if Saving is no longer set; otherwise the check repeats on
            // every update until Hide(Saving).
            if (_time > 0f)
            {
                _time -= Application.GuiSystem.DeltaTime;
            }
            else if (!_IsSet(Cause.Saving))
            {
                _scroll.Hide();
                _time = -1f;
            }

            base.OnUpdate();
        }

        private void _Set(Cause cause)
        {
            _causes |= cause;
        }

        private void _Unset(Cause cause)
        {
            _causes = _causes & (~cause);
        }

        protected bool _IsSet(Cause cause)
        {
            // True only when every bit of the mask is set, not just one of them.
            return ((_causes & cause) == cause);
        }

        public void Show(Cause cause)
        {
            // Repeated Show calls for a cause that is already active do nothing.
            if (_IsSet(cause))
            {
                return;
            }
            _Set(cause);
            if (cause == Cause.Saving)
            {
                ShowSaving(cause);
            }
            else if (!_IsSet((Cause.LoadingChapter | Cause.LoadingScene | Cause.LoadingStorage | Cause.Installing) & (~cause)))
            {
                // The mask excludes the cause being shown, and _IsSet needs all of its bits. So
                // with only LoadingChapter set, Show(LoadingScene) tests
                // LoadingChapter|LoadingStorage|Installing, finds it incomplete and reaches this
                // call again.
                ShowLoading(cause);
            }
        }

        public void Hide(Cause cause)
        {
            if (!_IsSet(cause))
            {
                return;
            }
            _Unset(cause);
            // The gears stay while any loading-type cause remains. A Hide(Saving) with none left
            // also reaches HideLoading, while the scroll itself is hidden by the OnUpdate
            // countdown.
            if (_IsSet(Cause.LoadingChapter))
            {
                return;
            }
            if (_IsSet(Cause.LoadingScene))
            {
                return;
            }
            if (_IsSet(Cause.LoadingStorage))
            {
                return;
            }
            if (_IsSet(Cause.Installing))
            {
                return;
            }
            HideLoading(cause);
        }

        protected virtual void ShowSaving(Cause cause)
        {
            _time = _minVisibleTime;
            _scroll.Show();
            _scroll.CurrentFrame = 0;
            UpdateScrollPosition();
        }

        protected virtual void ShowLoading(Cause cause)
        {
            _gears.Show();
            UpdateScrollPosition();
        }

        protected void UpdateScrollPosition()
        {
            if (_scroll.Visible)
            {
                // With the gears shown, the scroll moves up by the gear height plus 4, e.g. -(64 +
                // 4) = -68, so the two don't overlap. The position is set only while the scroll
                // reports Visible.
                _scroll.Y = (_gears.Visible ? (-(_gears.Height + 4)) : (0));
            }
        }

        protected virtual void HideLoading(Cause cause)
        {
            UnityEngine.Debug.Log("[BV] HideLoading: " + cause.ToString());
            UnityEngine.Debug.Log("[BV] Causes: " + _causes.ToString());
            UnityEngine.Debug.Log(UnityEngine.StackTraceUtility.ExtractStackTrace());
            _gears.Hide();
        }

        public virtual void SetTargetedChapter(string chapter)
        {
        }
    }
}

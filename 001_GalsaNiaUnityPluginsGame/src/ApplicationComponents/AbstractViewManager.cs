/*
 * View manager that keeps every view it creates and passes its lifecycle events to each one in
 * creation order: Init, per-frame update, config changes, context changes and scene-change
 * requests. Each forwarding override calls base first, so the manager's own Context and Control
 * are current before any view is notified. AbstractScreenViewManager supplies view creation by
 * reflection, passing the application's GuiElementFactory and GuiSystem to each view's
 * constructor.
 */
using System;
using System.Collections.Generic;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.View;
using GalsaNia.UnityPlugins.Game.SceneChange;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents {
    [RequireApplicationComponent(typeof(GuiElementFactory))]
    public abstract class AbstractViewManager : AbstractApplicationComponent {
        /// <summary>
        /// Views are added only through CreateView and are never removed here.
        /// </summary>
        private List<AbstractView> _views = new List<AbstractView>();
        public AbstractViewManager(AbstractGameApplication application)
            : base(application) {
        }
        protected virtual T CreateView<T>() where T : AbstractView {
            T view = InstantiateView<T>();
            _views.Add(view);
            return view;
        }
        protected abstract T InstantiateView<T>() where T : AbstractView;
        protected void HideAllViews() {
            _views.ForEach((AbstractView view) => {
                view.Hide();
            });
        }
        /// <summary>
        /// Views are initialized before base.Init reports this component as initialized. Only views
        /// already created at this point receive Init.
        /// </summary>
        public override void Init() {
            InitializeViews();
            base.Init();
        }
        private void InitializeViews() {
            _views.ForEach((AbstractView view) => {
                view.Init();
            });
        }
        /// <summary>
        /// Views advance by the GuiSystem's delta time, not by a value computed here.
        /// </summary>
        public override void OnUpdate() {
            base.OnUpdate();
            _views.ForEach((AbstractView view) => {
                view.Update(Application.GuiSystem.DeltaTime);
            });
        }
        public override void OnConfigChanged(Config.ConfigData oldConfig, Config.ConfigData newConfig) {
            base.OnConfigChanged(oldConfig, newConfig);
            _views.ForEach((AbstractView view) => {
                view.OnConfigChanged(oldConfig, newConfig);
            });
        }
        public override void OnGameContextChanged(GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl) {
            base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);
            _views.ForEach((AbstractView view) => {
                view.OnGameContextChanged(oldContext, newContext, oldControl, newControl);
            });
        }
        public override void OnSceneChangeRequested(SceneChangeRequest request, SceneChangeActions actions) {
            base.OnSceneChangeRequested(request, actions);
            _views.ForEach((AbstractView view) => {
                view.OnSceneChangeRequested(request, actions);
            });
        }
    }

    /// <summary>
    /// Combined with the inherited attribute, this class can initialize only after both
    /// GuiElementFactory and GuiSystem are initialized.
    /// </summary>
    [RequireApplicationComponent(typeof(GuiSystem))]
    public abstract class AbstractScreenViewManager : AbstractViewManager {
        public AbstractScreenViewManager(AbstractGameApplication application)
            : base(application) {
        }

        /// <summary>
        /// T must have a public constructor that accepts the GuiElementFactory and GuiSystem
        /// arguments in that order. Otherwise Activator.CreateInstance throws.
        /// </summary>
        protected override T InstantiateView<T>() {
            return (T)System.Activator.CreateInstance(typeof(T), Application.GuiElementFactory, Application.GuiSystem) as T;
        }
    }

}

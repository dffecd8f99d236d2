/*
 * Base class for components that a game application drives through lifecycle hooks. MayInitialize
 * checks that every component type named by a RequireApplicationComponent attribute, including
 * attributes on base classes, is already among the application's initialized components. Init
 * marks the component initialized and reports it to the application once. OnGameContextChanged
 * stores the context and control that subclasses read through the properties, while the other
 * hooks are empty so subclasses can override them. SetComponentBehaviours uses reflection to pass
 * this component to scene MonoBehaviours that implement the matching behaviour interface.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.Behaviours;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.SceneObjects;

namespace GalsaNia.UnityPlugins.Game {
    public abstract class AbstractApplicationComponent {
        private AbstractGameApplication _application;
        /// <summary>
        /// Stays null until the first OnGameContextChanged call, which is also the only place
        /// _control is assigned.
        /// </summary>
        private GameContext _context;
        private UnityGameControl _control;
        private bool _isInitialized;
        public AbstractGameApplication Application {
            get { return _application; }
        }
        public GameContext Context {
            get { return _context; }
        }
        public UnityGameControl Control {
            get { return _control; }
        }
        public bool IsInitialized {
            get { return _isInitialized; }
        }
        public AbstractApplicationComponent(AbstractGameApplication application) {
            _application = application;
        }
        public bool MayInitialize() {
            // Passing true includes inherited attributes, so AbstractScreenViewManager needs both
            // its own GuiSystem requirement and the GuiElementFactory requirement on
            // AbstractViewManager.
            object[] requirements = GetType().GetCustomAttributes(typeof(RequireApplicationComponent), true);
            for(int idx = 0; idx < requirements.Length; idx++) {
                var requirement = (RequireApplicationComponent)requirements[idx];
                // A requirement is met by an initialized component of exactly that type or any
                // subclass. With no attributes the loop never runs and the method returns true.
                if (!Application.InitializedComponents.Exists((AbstractApplicationComponent comp) => {
                    return comp.GetType() == requirement.RequiredComponent || comp.GetType().IsSubclassOf(requirement.RequiredComponent);
                })) {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// The guard ensures Application.ComponentInitialized is called at most once, however often
        /// this runs.
        /// </summary>
        protected void SetInitialized() {
            if (!_isInitialized) {
                _isInitialized = true;
                Application.ComponentInitialized(this);
            }
        }
        /// <summary>
        /// An override that skips base.Init must call SetInitialized itself, or the application is
        /// never told this component is ready.
        /// </summary>
        public virtual void Init() {
            SetInitialized();
        }
        /// <summary>
        /// Overrides must call base, or Context and Control keep their old values.
        /// </summary>
        public virtual void OnGameContextChanged(GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl) {
            _context = newContext;
            _control = newControl;
        }
        public virtual void OnConfigChanged(Config.ConfigData oldConfig, Config.ConfigData newConfig) {
        }
        public virtual void OnApplicationStateChanged(ApplicationState oldState, ApplicationState newState) {
        }
        public virtual void OnScreenResolutionChanged(Resolution oldResotion, Resolution newResolution) {
        }
        public virtual void OnSceneChangeRequested(SceneChangeRequest request, SceneChangeActions actions) {
        }
        public virtual void OnSceneChange(SceneChangeRequest request) {
        }
        public virtual void OnSceneChanged(SceneChangeRequest request) {
        }
        public virtual void OnSceneChangeComplete(SceneChangeRequest request, SceneChangeActions actions) {
        }
        public virtual void OnShotChanged(SceneCamera newShot) {
        }
        public virtual void OnUpdate() {
        }
        public virtual void OnLateUpdate() {
        }
        public virtual void OnQuit() {
        }
        /// <summary>
        /// Only behaviours implementing IApplicationComponentBehaviour&lt;T&gt; for exactly T
        /// qualify, because HasInterface compares types for equality. Each match then receives the
        /// component through a public SetComponent(T) method found by reflection. Behaviours
        /// without such a method are silently skipped.
        /// </summary>
        protected void SetComponentBehaviours<T>(T component) where T : AbstractApplicationComponent {
            List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
            foreach (MonoBehaviour behaviour in GameObject.FindObjectsOfType<MonoBehaviour>()) {
                if (HasInterface(behaviour, typeof(IApplicationComponentBehaviour<T>))) {
                    behaviours.Add(behaviour);
                }
            }
            System.Reflection.MethodInfo method;
            foreach (MonoBehaviour behaviour in behaviours) {
                // GetMethod with a type array matches only a public method whose single parameter
                // is exactly T.
                method = behaviour.GetType().GetMethod("SetComponent", new Type[] { typeof(T) });
                if (method != null) {
                    method.Invoke(behaviour, new object[] { component });
                }
            }
        }

        private bool HasInterface(MonoBehaviour behaviour, Type inf) {
            Type[] interfaces = behaviour.GetType().GetInterfaces();
            foreach (Type i in interfaces) {
                if (i == inf) {
                    return true;
                }
            }
            return false;
        }

    }

}

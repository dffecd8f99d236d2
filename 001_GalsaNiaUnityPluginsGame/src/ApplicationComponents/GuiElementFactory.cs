/*
 * Builds GUI elements by reflection, attaches each to a parent and an owning GUI system, and can
 * bind a cached properties asset to it under the key "GUI/" plus the element name. Elements that
 * implement ILocalizable are tracked from creation until destruction, so a change of text or
 * speech language re-localizes all live ones. Destruction is deferred: Destroy only hides an
 * element and queues it. OnUpdate then destroys each queued element once neither it nor its
 * top-level ancestor is blocking. It also drops the element's cached properties, so the next
 * element with that name reloads them from resources.
 */
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Properties;
using GalsaNia.UnityPlugins.Game.Image;

using System;
using System.Linq;

using System.Collections.Generic;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    /// <summary>
    /// Fabric that can create instances of GUI system elements.
    /// </summary>
    public class GuiElementFactory : AbstractApplicationComponent
	{
		/// <summary>
		/// Prefix for properties keys; the same "GUI/&lt;name&gt;" string is used as cache key,
		/// resource path and asset path.
		/// </summary>
		private static String BASE_PATH = "GUI/";

		public GuiElementFactory(AbstractGameApplication application)
            : base(application)
        {
        }

		#region creation

        /// <summary>
        /// The order matters: Owner is set and the element added to its parent before properties
        /// are applied, and Init runs last so it sees the applied properties. T must have a public
        /// constructor taking only the name string.
        /// </summary>
        private T Create<T>(string name, AbstractGuiElement parent, bool includeProps, IGuiSystem owner)
			where T : AbstractGuiElement
		{
			T drawable = Activator.CreateInstance(typeof(T), new object[] { name }) as T;
			drawable.Owner = owner;
			parent.AddChild(drawable);

            // Only registered here; removed again when the deferred destruction finally runs.
            if (drawable is ILocalizable)
            {
                _localizables.Add(drawable as ILocalizable);
            }

			// also try for special properties class
			if (includeProps)
			{
				// Any failure while locating or applying properties is logged and swallowed, so
				// the element is still initialized and returned without them.
				try
				{
					var type = typeof(T);
					var propName = type.Name;
					// special: when being a generic type, then the Name has a '`' followed by the number of generic args.
					// we simply cut that off for now until we need special props with generic arguments and it doesn't work.
					if (type.IsGenericType)
					{
						// For example a type named "ListBox`1" becomes "ListBox", giving
						// "GalsaNia.UnityPlugins.Game.GUI.Properties.ListBoxProperties".
						propName = propName.Substring(0, propName.IndexOf('`'));
					}

					propName = String.Format("GalsaNia.UnityPlugins.Game.GUI.Properties.{0}Properties", propName);
					// Type.GetType with a namespace-qualified name only searches the calling
					// assembly and the core library, and yields null if no such class exists
					// there.
					var t = Type.GetType(propName);
					CreateOrLoadProperties(name, t, drawable);
				}
				catch (Exception e)
				{
					Debug.LogError(e);
				}
			}
			drawable.Init();
			return drawable;
		}
	
		internal T Create<T>(string name, AbstractGuiElement parent)
			where T : AbstractGuiElement
		{
			return Create<T>(name, parent, false, Application.GuiSystem);
		}

        internal T CreatePropertyBound<T>(string name, AbstractGuiElement parent)
            where T : AbstractGuiElement
        {
            return Create<T>(name, parent, true, Application.GuiSystem);
        }

        internal T Create<T>(string name, AbstractGuiElement parent, IGuiSystem owner)
            where T : AbstractGuiElement
        {
            return Create<T>(name, parent, false, owner);
        }

        internal T CreatePropertyBound<T>(string name, AbstractGuiElement parent, IGuiSystem owner)
            where T : AbstractGuiElement
        {
            return Create<T>(name, parent, true, owner);
        }

		#endregion

		#region properties
		
		/// <summary>
		/// Keyed by "GUI/&lt;element name&gt;", so all elements sharing a name share one properties
		/// object, whose Target is whichever element requested it last.
		/// </summary>
		private Dictionary<string, GuiProperties> _properties
			= new Dictionary<string, GuiProperties>();

        private List<ILocalizable> _localizables = new List<ILocalizable>();
		
		/// <summary>
		/// Creates or loads serialized GuiProperties for a Drawable.
		/// </summary>
		/// <returns>the created or loaded GuiProperties.</returns>
		/// <param name="drawable">the drawble to create the
		/// properties for.</param>
		/// <typeparam name="T">The properties type.</typeparam>
		public T CreateOrLoadProperties<T>(Container drawable)
            where T : GuiProperties, new()
		{
			return CreateOrLoadProperties(drawable.Name, typeof(T), drawable) as T;
		}

		private ImageAtlas _inputAtlas;
		/// <summary>
		/// The input atlas is loaded lazily on the first label and then reused for every later
		/// provider.
		/// </summary>
		public GlyphChunkProvider CreateChunkProviderForLabel(Label label)
        {
			if (_inputAtlas == null)
			{
				_inputAtlas = Application.ResourceManager.GetInputAtlas();
			}
			return new GlyphChunkProvider(this, _inputAtlas, label);
		}

		/// <summary>
		/// Three cases: a cached entry is retargeted and pushed onto the element. An asset found in
		/// resources is cached and pushed. If neither exists, a fresh instance is created, filled
		/// from the element's current state via Pull, and cached.
		/// </summary>
		public GuiProperties CreateOrLoadProperties(string name, Type t, AbstractGuiElement subject)
		{
			var path = BASE_PATH + name;
            GuiProperties p = null;
            if (!_properties.ContainsKey(path))
            {
                p = Application.ResourceManager.GetResource(path, t)
                    as GuiProperties;
                if (p == null)
                {
                    p = ScriptableObject.CreateInstance(t) as GuiProperties;
                    p.Target = subject;
                    p.Pull();
                }
                else
                {
                    p.Target = subject;
                    p.Push();
                }
                _properties.Add(path, p);
            }
            else
            {
                p = _properties[path];
                p.Target = subject;
                p.Push();
            }

			return p;
		}

		/// <summary>
		/// Only entries that still have a target are written, each to the asset path derived from
		/// that target's name.
		/// </summary>
		public void ValidatePropertyAssets(IGuiPropertiesFactory factory)
		{
			foreach (var pair in _properties.Values)
			{
				if (pair != null && pair.Target != null)
				{
					var path = BASE_PATH + pair.Target.Name;
					var type = pair.GetType();
					
					factory.CreateSettingsAsset(pair, path);
					Debug.Log("Ensuring existance of " + pair.Target.Name + " of Type " + pair.GetType());
				}
			}
		}
		#endregion
		
		#region destroying

		private List<AbstractGuiElement> _toBeDestroyed
			= new List<AbstractGuiElement>();

		/// <summary>
		/// With recursive set, children are queued before their parent, so the parent lands later
		/// in the destruction list.
		/// </summary>
		public void Destroy(AbstractGuiElement element, bool recursive = false)
		{
			if (recursive)
			{
				foreach (var d in element.Children)
				{
					Destroy(d, recursive);
				}
			}

			if (element is Drawable)
			{ // can be passive when not being substantial and invisible
				// Not pulled into its properties: they are the loaded asset that the next element of
				// this name gets.
				element.UpdatePropertiesOnChange = false;
				(element as Drawable).Substantial = false;
				(element as Drawable).Visible = false;
			}

			_toBeDestroyed.Add(element);
		}

		public AbstractGuiElement[] ToBeDestroyed
		{
			// Returns a snapshot, so callers cannot change the pending list.
			get { return _toBeDestroyed.ToArray(); }
		}

		#endregion
		
		#region updating

		public override void OnUpdate()
		{
			base.OnUpdate();
			UpdateProperties();
			UpdateDestroyDrawables();
		}

        private void UpdateProperties()
        {
        }

        /// <summary>
        /// Walks up until it reaches the ancestor whose parent is the root, and asks that one. For
        /// chain root, A, B, C, calling it with C returns A.IsBlocking(); a root-level element
        /// answers for itself.
        /// </summary>
        private bool _ParentIsBlockting(AbstractGuiElement element)
        {
            if (element.Parent != null && 
                element.Parent.Parent != null)
            {
                return _ParentIsBlockting(element.Parent);
            }
            else
            {
                return element.IsBlocking();
            }
        }

		private void UpdateDestroyDrawables()
		{
			// after deferring, all have some recursive destruction being in progress...
			foreach (var element in _toBeDestroyed.Where((entry) => !entry.IsBlocking()).ToArray())
			{
				if (element != null && !_ParentIsBlockting(element))
				{
					element.Destroy(Application.ResourceManager);

                    if (element is ILocalizable)
                    {
                        _localizables.Remove(element as ILocalizable);
                    }

					_toBeDestroyed.Remove(element);
					
					// remove stale properties
					var path = BASE_PATH + element.Name;
					if (_properties.ContainsKey(path))
					{
						_properties.Remove(path);
					}
				}
			}
		}

		#endregion

        #region configuration handling

        private void UpdateLocalizables(Config.ConfigData oldConfig, Config.ConfigData newConfig)
        {
            // Re-localizes when the text language changes, or when text is set to OFF and the
            // speech language changes. Changing only the speech language while text is on does
            // nothing.
            var textLangChanged = oldConfig.TextLang != newConfig.TextLang;
			var textLangIsOff = newConfig.TextLang == Config.OFF_VALUE && oldConfig.SpeachLang != newConfig.SpeachLang;
            if (textLangChanged || textLangIsOff)
            {
				foreach( var localizable in _localizables )
				{
					localizable.Localize();
				}
			}
		}

		public override void OnConfigChanged(Config.ConfigData oldConfig, Config.ConfigData newConfig)
		{
			base.OnConfigChanged(oldConfig, newConfig);
            UpdateLocalizables(oldConfig, newConfig);
		}

		#endregion
    }
}

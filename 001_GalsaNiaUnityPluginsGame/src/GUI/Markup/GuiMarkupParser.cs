/*
 * Builds a tree of GUI elements from a small XML dialect. CreateFromMarkup parses the text and
 * hands the first node to BuildRecursive. That method picks the element type from the tag name
 * (group, spacer, label, image or button), creates it through the factory under its parent with a
 * slash-joined name, builds all child nodes into it first, and then applies attribute-driven
 * settings. These settings cover placement, size, z depth, alignment, effects and event handlers.
 * Textures, atlas data, text styles and event handlers come from the IGuiMarkupResourceProvider,
 * and numeric attributes are parsed with the invariant culture.
 */
using System;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using System.Xml;
using System.Reflection;
using UnityEngine;
using System.IO;
using System.Globalization;
using GalsaNia.UnityPlugins.Game.GUI.Effects;

namespace GalsaNia.UnityPlugins.Game.GUI.Markup
{
    public class GuiMarkupParser
    {
        GalsaNia.UnityPlugins.Game.ApplicationComponents.GuiElementFactory _factory;
        GalsaNia.UnityPlugins.Game.ApplicationComponents.GuiSystem _system;

        IGuiMarkupResourceProvider _provider;
        public GuiMarkupParser(GalsaNia.UnityPlugins.Game.ApplicationComponents.GuiElementFactory factory,
            GalsaNia.UnityPlugins.Game.ApplicationComponents.GuiSystem system, IGuiMarkupResourceProvider provider)
        {
            _factory = factory;
            _system = system;
            _provider = provider;
        }

        /// <summary>
        /// Without an explicit parent, the root element is attached to the system's SafeFrame.
        /// Invalid XML makes LoadXml throw.
        /// </summary>
        public AbstractGuiElement CreateFromMarkup(String text, AbstractGuiElement parent = null)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            // Every ampersand is escaped, so markup cannot contain entity references; a written
            // "&amp;" will show up as "&amp;" in the text.
            text = text.Replace("&", "&amp;");
            // Only doc.FirstChild is built, so any node before the root element would be built
            // instead of it.
            doc.LoadXml(text);

			// Returns whatever BuildRecursive gives, which is null for a tag it does not know.
			return BuildRecursive(doc.FirstChild, parent != null ? parent : _system.SafeFrame);
        }

        /// <summary>
        /// This is only a shape check on the trimmed text and does not test whether the XML is
        /// well-formed.
        /// </summary>
        public bool IsMarkup(string text)
        {
            return text.Trim().StartsWith("<") && text.Trim().EndsWith(">");
        }

        /// <summary>
        /// Every child node is built into the new element before the element's own attributes are
        /// applied. A label's text node also passes through here and returns null without creating
        /// anything. Element names are the parent's name, a slash, and then the "name" attribute or
        /// the tag name; for example, "Frame/title".
        /// </summary>
        AbstractGuiElement BuildRecursive(XmlNode node, AbstractGuiElement parent)
        {
			if( node.Name == "group")
			{
				var group = _factory.Create<Group>(parent.Name + "/" + GetName(node), parent);
				// Group start
				foreach(XmlNode child in node)
				{
					// The group's layout is applied only after all of its children exist.
					BuildRecursive(child, group);
				}
				// End action
				ApplyEffects(group, node);
				ApplyLayout(group, node);
                ApplyFixedSize(group, node);
                ApplyAlignment(group, node);
                ApplyPlacement(group, node);
				return group;
			}
            else if( node.Name == "spacer" )
            {
                var spacer = _factory.Create<Container>(parent.Name + "/" + GetName(node), parent);
                // Group start
                foreach( XmlNode child in node )
                {
                    BuildRecursive(child, spacer);
                }

                // End action
                ApplyFixedSize(spacer, node);

                return spacer;
            }
            else if( node.Name == "label" )
            {
                var label = _factory.Create<Label>(parent.Name + "/" + GetName(node), parent);

                // Group start
                label.Substantial = false;
                foreach( XmlNode child in node )
                {
                    BuildRecursive(child, label);
                }

                // End action
                ApplyStyle(label, node);
                ApplyPlacement(label, node);
                ApplyZDepth(label, node);
                ApplyFixedSize(label,node);
                ApplyFontSize(node, label);
                ApplyEffects(label, node);
                // The click handler runs after the picked handler and keeps Pickable set when
                // either "pickable" or "clickable" is given.
                AppyPickedHandler(label, node);
                // Because ApplyStyle runs before ApplyZDepth, the depth ApplyStyle sets is
                // overwritten by the one that includes the "z" offset.
                ApplyClickHandler(label, node);

				return label;
            }
            else if (node.Name == "image")
            {
                var image = _factory.Create<GuiSpriteScalable>(parent.Name + "/" + GetName(node), parent);
                // Group start
                image.Substantial = false;
                foreach (XmlNode child in node)
                {
                    BuildRecursive(child, image);
                }

                // End action
                ApplyPlacement(image, node);
                ApplyZDepth(image, node);
                ApplyAlignment(image, node);

                if( HasAttribute(node, "width") )
                {
                    // The width and height set the image's base size here, rather than going
                    // through ApplyFixedSize.
                    image.BaseWidth = (int)QueryValue(node,"width");
                }
                if( HasAttribute(node, "height") )
                {
                    image.BaseHeight = (int)QueryValue(node, "height");
                }
                if( HasAttribute(node, "focus_scale") )
                {
                    // A focus_scale starts the image at that scale, and ApplyEffects also adds
                    // focus and unfocus easing for it.
                    image.Scale = QueryValue(node, "focus_scale");
                }
                if( HasAttribute(node, "color") )
				{
					// Expects "r,g,b" with values from 0 to 255; for example, "255,128,0" becomes
					// (1, about 0.502, 0). Any other number of parts is ignored, and a part that
					// is not a number throws.
					var colors = QueryText(node, "color").Split(',');
					if(colors.Length == 3) {
						float r = float.Parse(colors[0], CultureInfo.InvariantCulture)/255;
						float g = float.Parse(colors[1], CultureInfo.InvariantCulture)/255;
						float b = float.Parse(colors[2], CultureInfo.InvariantCulture)/255;
						image.Color = new Color(r,g,b);
					}
				}

                ApplyEffects(image, node);
                ApplyImage(image, node);
                AppyPickedHandler(image, node);
                ApplyClickHandler(image, node);

				return image;
            }
            else if (node.Name == "button")
            {
                var button = _factory.Create<Button>(parent.Name + "/" + GetName(node), parent);

                // Group start
                button.Substantial = false;
                foreach (XmlNode child in node)
                {
                    BuildRecursive(child, button);
                }

                // End action
                ApplyPlacement(button, node);
                ApplyZDepth(button, node);
                ApplyAlignment(button, node);
                ApplyFixedSize(button, node);
                ApplyEffects(button, node);
                ApplyImageAtlas(button, node);
                ApplyStateNames(button, node);
                AppyPickedHandler(button, node);
                ApplyClickHandler(button, node);

                return button;
            }

            return null;
        }

        /// <summary>
        /// Runs after ApplyStyle, so a "fontsize" attribute overrides the style's size.
        /// </summary>
        void ApplyFontSize(XmlNode node, Label label)
        {
            if( HasAttribute(node, "fontsize") )
            {
                label.FontSize = (int)QueryValue(node, "fontsize");
            }
        }

        string GetName(XmlNode node)
        {
            if( HasAttribute(node, "name" ))
            {
                return node.Attributes["name"].Value;
            }
            return node.Name;
        }

        /// <summary>
        /// With a name of "ok", the state names become "ok_n", "ok_s" and "ok_a". Without a name
        /// attribute, the button keeps its existing state names.
        /// </summary>
        void ApplyStateNames(Button button, XmlNode node)
        {
            if (HasAttribute(node, "name"))
            {
                string name = node.Attributes["name"].Value;
                button.StateNames = new string[3] { name + "_n", name + "_s", name + "_a" };
            }
        }

        /// <summary>
        /// Loads "&lt;src&gt;.txa" as the atlas data, plus a texture at "&lt;src&gt;". The texture
        /// is fetched by invoking the provider's generic GetResource method for Texture2D through
        /// reflection on the provider's runtime type.
        /// </summary>
        void ApplyImageAtlas(Button button, XmlNode node)
        {
            if (HasAttribute(node,"src"))
            {
                var imageAtlasData = _provider.GetResource<TextAsset>(node.Attributes["src"].Value+".txa");
                var texture = _provider.GetType().GetMethod("GetResource").MakeGenericMethod(typeof(Texture2D)).Invoke(_provider, new object[]{ node.Attributes["src"].Value }) as Texture2D;
                button.ImageAtlas = new Image.ImageAtlas(texture, imageAtlasData.bytes);
            }
        }

        /// <summary>
        /// Every call starts from the Text layer depth, and "z" is subtracted from it; for example,
        /// z="2" gives that depth minus 2.
        /// </summary>
        void ApplyZDepth(Drawable drawable, XmlNode node)
        {
            drawable.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Text);
            if (HasAttribute(node, "z"))
            {
                drawable.ZDepth -=  (int)QueryValue(node, "z");
            }
        }

        /// <summary>
        /// Only the presence of "pickable" counts, and its value is ignored.
        /// </summary>
        void AppyPickedHandler(Drawable drawable, XmlNode node)
        {
            drawable.Pickable = HasAttribute(node, "pickable");
            if (drawable.Pickable)
            {
                drawable.OnPicked += _provider.GetPickedEventHandeler();
            }
        }

        /// <summary>
        /// Must run after AppyPickedHandler. It ORs Clickable into Pickable, so that assigning
        /// Pickable earlier does not clear it.
        /// </summary>
        void ApplyClickHandler(Drawable drawable, XmlNode node)
        {
            drawable.Clickable = HasAttribute(node,"clickable");
            drawable.Pickable = drawable.Pickable || drawable.Clickable;
            if (drawable.Clickable)
            {
                drawable.OnClicked += _provider.GetClickedEventHandeler();
            }
        }


        void ApplyImage(GuiSprite image, XmlNode node)
        {
            if (HasAttribute(node, "src"))
            {
                var texture = _provider.GetType().GetMethod("GetResource").MakeGenericMethod(typeof(Texture2D)).Invoke(_provider, new object[] { node.Attributes["src"].Value }) as Texture2D;
                image.TextureAtlas = texture;
            }
        }

        /// <summary>
        /// The "focus" effect eases "Scale" using the focus_scale value and then 1.0. The "unfocus"
        /// effect uses the same two values swapped. Both use 0.1 for their remaining number.
        /// </summary>
        void ApplyEffects(Container container, XmlNode node)
        {
            if( HasAttribute(node, "fade_in") )
            {
                var effect = EffectFactory.AlphaFadeIn(QueryValue(node,"fade_in"), true, true);
                container.AddShowEffect(effect);
            }
            if (HasAttribute(node, "fade_out"))
            {
                var effect = EffectFactory.AlphaFadeOut(QueryValue(node, "fade_out"), true, true);
                container.AddHideEffect(effect);
            }
            if( HasAttribute(node, "focus_scale") )
            {
                var effect = new EaseEffect("Scale", QueryValue(node, "focus_scale"), 1.0f, 0.1f, true);
                container.AddEffect("focus", effect);
                var effect2 = new EaseEffect("Scale", 1.0f, QueryValue(node, "focus_scale"), 0.1f, true);
                container.AddEffect("unfocus", effect2);
            }           
        }

        void ApplyPlacement(Container group, XmlNode node)
        {
            if (HasAttribute(node, "x"))
            {
                group.X = (int)QueryValue(node, "x");
            }
            if (HasAttribute(node, "y"))
            {
                group.Y = (int)QueryValue(node, "y");
            } 
        }

        /// <summary>
        /// When there is no "style" attribute, or the provider returns null, a default TextStyle is
        /// used. The label's text comes from the node's InnerText, which includes the text of all
        /// descendants.
        /// </summary>
        void ApplyStyle(Label label, XmlNode node)
        {
            TextStyle textStyle = null;
            if (HasAttribute(node, "style"))
            {
                string styleName = QueryText(node, "style");
                textStyle = _provider.GetTextStyle(styleName);
            }

            if (textStyle == null)
            {
                textStyle = new TextStyle();
            }

            label.FontName = textStyle.FontName;
            label.FontSize = textStyle.FontSize;
            label.Color = textStyle.FontColor;
            label.HighColor = textStyle.GradientColor;
            label.LineSpacing = textStyle.LineSpacing;

            ApplyLayout(label, node);
			ApplyAlignment(label, node);
            label.Text = node.InnerText;
        }

        /// <summary>
        /// Only the label's z depth is set here, and the node is not read.
        /// </summary>
        void ApplyLayout(Label label, XmlNode node)
        {
            label.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Text);
        }

        /// <summary>
        /// Each axis sets its anchor and its origin to the same value. A missing or unknown value
        /// leaves that axis as it was, and the comparison is case-sensitive.
        /// </summary>
        void ApplyAlignment(Container subject, XmlNode node)
        {
            if (QueryAttribute(node, "valign", "bottom"))
            {
                subject.VAnchor = Container.VerticalAlignment.Bottom;
                subject.VOrigin = Container.VerticalAlignment.Bottom;
            }
            else if (QueryAttribute(node, "valign", "center"))
            {
                subject.VAnchor = Container.VerticalAlignment.Center;
                subject.VOrigin = Container.VerticalAlignment.Center;
            }
            else if (QueryAttribute(node, "valign", "top"))
            {
                subject.VAnchor = Container.VerticalAlignment.Top;
                subject.VOrigin = Container.VerticalAlignment.Top;
            }

            if (QueryAttribute(node, "halign", "left"))
            {
                subject.HAnchor = Container.HorizontalAlignment.Left;
                subject.HOrigin = Container.HorizontalAlignment.Left;
            }
            else if (QueryAttribute(node, "halign", "center"))
            {
                subject.HAnchor = Container.HorizontalAlignment.Center;
                subject.HOrigin = Container.HorizontalAlignment.Center;
            }
            else if (QueryAttribute(node, "halign", "right"))
            {
                subject.HAnchor = Container.HorizontalAlignment.Right;
                subject.HOrigin = Container.HorizontalAlignment.Right;
            }
        }

        private bool HasAttribute( XmlNode xmlNode, string attribute)
        {
            return xmlNode.Attributes[attribute] != null;
        }

        string QueryText(XmlNode xmlNode, string attribute)
        {
            // Callers check HasAttribute first, because a missing attribute makes the Value access
            // throw.
            return xmlNode.Attributes[attribute].Value;
        }

        /// <summary>
        /// Uses float.Parse with the invariant culture and throws on a missing or malformed value.
        /// </summary>
        float QueryValue(XmlNode xmlNode, string attribute)
        {
            // The cast to int at call sites truncates toward zero; for example, "12.7" becomes 12.
            return float.Parse(xmlNode.Attributes[attribute].Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Width and height are applied separately, so either one can be given alone.
        /// </summary>
        void ApplyFixedSize( Container item, XmlNode node)
        {
            if( HasAttribute(node, "width") )
            {
                item.Width = (int)QueryValue(node, "width");
            }
            if (HasAttribute(node, "height"))
            {
                item.Height = (int)QueryValue(node, "height");
            }
        }

        /// <summary>
        /// Takes this overload over the Label one because it is called with a Group. Any other
        /// "layout" value leaves the group unchanged.
        /// </summary>
        void ApplyLayout(Group group, XmlNode node)
        {
            if (QueryAttribute(node, "layout", "vertical"))
            {
                group.ApplyLayout(Group.Layout.Vertical);
            }
            else if (QueryAttribute(node, "layout", "horizontal"))
            {
                group.ApplyLayout(Group.Layout.Horizontal);
            }
        }

        bool QueryAttribute(XmlNode xmlNode, string attribute, string value)
        {
            if( xmlNode.Attributes[attribute] == null )
            {
                return false;
            }
            string foundValue = xmlNode.Attributes[attribute].Value;
            return foundValue == value;
        }
    }
}

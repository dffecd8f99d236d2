/*
 * Cross-fades a sprite to a new texture. Each ChangeImage adds a child sprite that copies this
 * sprite's layout, and an easer raises the child's alpha from 0 to 1 over Duration. When the easer
 * reaches 1, the texture and source region move onto this sprite and the child is detached. Update
 * advances the pending easers and drops the finished ones.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI
{
	using static GalsaNia.UnityPlugins.Game.Util.EaseUtil;
	
	internal class ImageCrossFader : GuiSprite
	{
		List<ContinuesEaser> _alphaFader = new List<ContinuesEaser>();
		float _duration = 6f;
		
		public ImageCrossFader(string name) : base(name)
		{
		}
		
		public void ChangeImage(Texture texture)
		{
			var image = new GuiSprite(string.Format("{0}_{1}", Name, _alphaFader.Count));
			image.X = this.X;
			image.Y = this.Y;
			image.Width = this.Width;
			image.Height = this.Height;
			image.HAnchor = this.HAnchor;
			image.HOrigin = this.HOrigin;
			image.VAnchor = this.VAnchor;
			image.VOrigin = this.VOrigin;
			// Each pending fade sits one depth step further; for example, ZDepth 10 with two
			// pending fades gives 7.
			image.ZDepth = this.ZDepth - _alphaFader.Count - 1;
			image.Visible = Visible;
			image.Pickable = Pickable;
			image.Saturation = Saturation;
			
			image.Parent = this;
			image.TextureAtlas = texture;
			
			var easer = new ContinuesEaser((ContinuesEaser _easer)=>
			{		
				if(image == null)
					return;
				
				if(_easer.Current != 1f)
				{
					// Scaled by this sprite's own alpha, so the child never appears more opaque
					// than its parent.
					image.Color = GalsaNia.UnityPlugins.Game.Util.ColorUtil.ChangeAlpha(image.Color, _easer.Current * Color.a);
				}
				else 
				{
					this.TextureAtlas = image.TextureAtlas;
					this.SourceRegion = image.SourceRegion;
					
					image.Parent = null;
					image = null;
				}
			});
			
			easer.Ease(0f, 1f, _duration);
			_alphaFader.Add(easer);
		}
		
		public float Duration{
			get { return _duration; }
			set { _duration = value; }
		}
		
		public override void Update (float deltaTime)
		{
			for(int i=0; i< _alphaFader.Count; i++) {
				if(!_alphaFader[i].Update(deltaTime))
					_alphaFader.Remove(_alphaFader[i]);
			}
			
			base.Update (deltaTime);
		}
	}
}

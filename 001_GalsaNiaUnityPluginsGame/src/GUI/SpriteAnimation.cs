/*
 * Plays an atlas as a frame animation on a sprite, treating each atlas entry index as one frame.
 * Update advances the frame over time while the sprite is visible, and every frame change, whether
 * from Update, CurrentFrame or a new atlas, copies that entry's source rectangle into
 * SourceRegion.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Image;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI
{
	public class SpriteAnimation : GuiSprite
	{
		private ImageAtlas _imageAtlas;
		public ImageAtlas ImageAtlas
		{
			get { return _imageAtlas; }
			set
			{
				// Setting the atlas also shows the current frame at once, so the value must not be
				// null.
				_imageAtlas = value;
				this.TextureAtlas = _imageAtlas.Atlas;
				UpdateFrame(_frame);
			}
		}

		public int FramesPerSecond { get; set; }

		public SpriteAnimation(string name) : base(name)
		{
			FramesPerSecond = 1;
		}

		private float _dframe;
		private int _frame;
		public int CurrentFrame
		{
			get { return _frame; }
			set
			{
				_frame = value;
				// Restarts the time towards the next frame.
				_dframe = 0;
				UpdateFrame(value);
			}
		}

		public override void Update(float deltaTime)
		{
			base.Update(deltaTime);
			if (!this.Visible) return;
			if (_imageAtlas != null)
			{
				// With 10 frames per second and 0.05 s per update, _dframe grows by 0.5, so the
				// frame advances every second update; any remainder above 1 is dropped and the
				// frame wraps after the last entry.
				_dframe += deltaTime * FramesPerSecond;
				if (_dframe >= 1)
				{
					_frame++;
					_frame %= _imageAtlas.Count;
					_dframe = 0;
					UpdateFrame(_frame);
				}
			}
		}

		private void UpdateFrame(int frame)
		{
			SourceRegion = _imageAtlas.GetSourceRect(frame);
		}
	}
}

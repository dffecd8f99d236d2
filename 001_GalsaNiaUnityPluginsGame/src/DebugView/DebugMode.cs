/*
 * Base class for debug panel pages: each page names and describes itself, updates every frame and
 * draws its own GUI, and may override empty hooks for component and scene-change notifications. It
 * also offers shared GUI helpers for background color, a translucent background style and font
 * styles, plus a builder for timestamped log file paths.
 */
using System;
using UnityEngine;
using System.IO;
using GalsaNia.UnityPlugins.Game.SceneChange;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
	public abstract class DebugMode
	{
		protected enum FontColor
		{
			Normal,
			Black,
			Yellow,
			Red,
			Orange,
		}
		
		private DebugView _view;
		
		public abstract string Name { get; }
		
		public abstract string Description { get; }
		
		public abstract void Update();
		
		public abstract void PrintContent();
		
		protected DebugView View { get { return _view; } }
		
		public DebugMode(DebugView view)
		{
			_view = view;
		}
		
		public virtual void SetComponent(AbstractApplicationComponent component)
		{
		}

		public virtual void OnSceneChange(SceneChangeRequest request)
		{
		}

		public virtual void OnSceneChanged(SceneChangeRequest request)
		{
		}
		
		/// <summary>
		/// Holds the GUI background color from before the first SetGuiBackgroundColor call, so
		/// several calls in a row still restore the original; null means there is nothing to
		/// restore.
		/// </summary>
		private Color? color = null;
		
		protected void SetGuiBackgroundColor(Color c)
		{
			if (!color.HasValue)
			{
				color = UnityEngine.GUI.backgroundColor;
			}
			
			UnityEngine.GUI.backgroundColor = c;
		}
		
		protected void RestoreGuiBackgroundColor()
		{
			if (color.HasValue)
			{
				UnityEngine.GUI.backgroundColor = color.Value;
				color = null;
			}
		}
		
		private Texture2D _bgTexture = null;
		private GUIStyle _bgStyle = null;
		
		/// <summary>
		/// Builds the 1×1 half-transparent gray texture and its style once and returns that same
		/// style on every later call.
		/// </summary>
		protected GUIStyle GetBackgroundStyle()
		{
			
			if (_bgTexture == null)
			{
				_bgTexture = new Texture2D(1, 1);
				_bgTexture.SetPixel(0, 0, new Color(.5f, .5f, .5f, .5f));
				_bgTexture.Apply();
			}
			
			if (_bgStyle == null)
			{
				_bgStyle = new GUIStyle();
				_bgStyle.normal.background = _bgTexture;
			}
			
			return _bgStyle;
		}
		
		/// <summary>
		/// Each call returns a new style; FontColor.Normal and any unlisted value give white text.
		/// </summary>
		protected GUIStyle CreateFontStyle(int fontSize, FontStyle style = FontStyle.Normal, FontColor color = FontColor.Normal, TextAnchor alignment = TextAnchor.MiddleLeft)
		{
			GUIStyle s = new GUIStyle();
			s.fontSize = fontSize;
			s.fontStyle = style;
			s.alignment = alignment;
			
			switch (color)
			{
				case FontColor.Black:
					s.normal.textColor = Color.black; 
					break;
					
				case FontColor.Yellow:
					s.normal.textColor = Color.yellow;
					break;
					
				case FontColor.Red:
					s.normal.textColor = Color.red;
					break;
					
				case FontColor.Orange:
					s.normal.textColor = new Color(1f, 0.5f, 0f);
					break;
					
				case FontColor.Normal:
				default:
					s.normal.textColor = Color.white;
					break;
			}
			
			return s;
		}
		
		/// <summary>
		/// Xbox 360 logs go to the data path, PS3 logs two folders above it, and other platforms to
		/// a fixed subfolder of My Documents that is created when missing.
		/// </summary>
		protected string GetUniqueLogFile(string postfix, string extension = "log")
		{
			string basePath = "";
			
			if (Application.platform == RuntimePlatform.XBOX360)
			{
				basePath = Application.dataPath;
			}
			else if (Application.platform == RuntimePlatform.PS3)
			{
				basePath = Application.dataPath;
				basePath = Path.Combine(basePath, "..");
				basePath = Path.Combine(basePath, "..");
			}
			else
			{
				basePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
				basePath = Path.Combine(basePath, "The Raven");
				if (!Directory.Exists(basePath))
					Directory.CreateDirectory(basePath);
			}
			
			DateTime now = DateTime.Now;
			// The name is year-month-day-hour-minute-second, a space, then postfix and extension,
			// e.g. postfix "fps" gives "YYYY-MM-DD-hh-mm-ss fps.log"; the stamp changes once per
			// second.
			string timestamp = now.Year.ToString("00") + "-" + 
				now.Month.ToString("00") + "-" + 
					now.Day.ToString("00") + "-" + 
					now.Hour.ToString("00") + "-" + 
					now.Minute.ToString("00") + "-" + 
					now.Second.ToString("00") + " ";
			timestamp += postfix + "." + extension;
			return Path.Combine(basePath, timestamp);
		}
	}
	
}

/*
 * Lists each camera from Camera.allCameras with its name and whether it is enabled, inside a
 * background-styled box. It also forwards Update and PrintContent to an option collection that the
 * constructor creates empty.
 */
using UnityEngine;
using static GalsaNia.UnityPlugins.Game.ApplicationComponents.CameraManager;
using static GalsaNia.UnityPlugins.Game.ApplicationComponents.QualityManager;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
	/// <summary>
	/// Displays info about the debug unity cameras.
	/// </summary>
	public class UnityCameraDebugMode : DebugMode
	{
		OptionsCollection _options;
		
		public override string Name
		{
			get
	        {
	            return "Debug Unity Cameras";
	        }
		}
		
		public override string Description 
		{
			get
			{
	                return "Shows currently active render camera";
			}
		}
		
		public UnityCameraDebugMode(DebugView view) : base(view)
		{
			_options = new OptionsCollection();
		}
		
		public override void Update ()
		{
			_options.Update();
		}
		
		public override void PrintContent ()
		{
			Camera guiCamera = View.Application.GuiSystem.GuiCamera;
			bool guiOk = guiCamera != null && guiCamera.enabled;
			if (guiOk)
			{
				bool guiActive = guiCamera.gameObject.activeInHierarchy;
			}
			
			GUILayout.BeginVertical(GetBackgroundStyle());
			foreach(Camera cam in Camera.allCameras)
			{
				GUILayout.Label(cam.name+":\n"+(cam.enabled ? "active" : "inactive"));
			}
			GUILayout.EndVertical();
			
			_options.PrintContent();
		}
	}
}

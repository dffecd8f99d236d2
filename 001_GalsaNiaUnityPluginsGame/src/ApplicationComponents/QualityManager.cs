namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
	using System;
	using Behaviours;
	using Behaviours.Cameras.FX;
	using Behaviours.Cameras.Overrides;
	using GalsaNia.Game.Core.Util;
	using SceneChange;
	using SceneObjects;
	using UnityEngine;

	/// <summary>
    /// This component is responsible for the actual setup of graphics quality. Removal of effects, reduction of model quality etc... anything
    /// that "brings the game to its knees" when playing on a potato shall be done in here. 
    /// </summary>
	[RequireApplicationComponent(typeof(Config))]
	public class QualityManager : AbstractApplicationComponent
	{
		public enum QualityLevel
		{
			Low = 0,
			Medium,
			High,
			Ultra
		}
		
		/// <summary>
		/// Indicates whether the light should be used with or without shadows.
		/// </summary>
		private bool _useLowQualityLighting = false;

		/// <summary>
		/// The scene's initial fog settings. Captured on the first shot after a scene change and restored for shots without a fog override.
		/// </summary>
		private FogOverride _sceneFogSettings;

		/// <summary>
		/// Current quality level (Gets initialized when config is loaded first time)
		/// </summary>
		private QualityLevel _currentQuality;

		/// <summary>
		/// Subscribe to get informed about quality setting changes
		/// </summary>
		public EventUtil<QualityChangedEventHandler> OnQualityChanged = new EventUtil<QualityChangedEventHandler>();	

		/// <summary>
		/// The requirements of currently recommended/supportable image effeckt
		/// </summary>
		private ImageEffectRequirement _currentReq = new ImageEffectRequirement();

		/// <summary>
		/// All available quality levels 
		/// </summary>
		public QualityLevel[] QualityLevels
		{
			get { return Enum.GetValues(typeof (QualityLevel)) as QualityLevel[]; }
		}

		/// <summary>
		/// The current quality settings in use
		/// </summary>
		public QualityLevel CurrentQuality
		{
			get { return _currentQuality; }
		}
		
		public QualityManager(AbstractGameApplication application) : base(application)
		{
		}
		
		public override void Init()
		{
			_currentQuality = Application.Config.Data.Quality;
			SetQuality();
			
			BroadcastQuality();
			
			base.Init();
		}

		/// <summary>
		/// Gets the current quality level (what unity says)
		/// </summary>
		/// <returns></returns>
		public virtual QualityLevel GetCurrentQualityLevel()
		{
			int quParam1 = QualitySettings.GetQualityLevel();
			// Unity levels beyond the enum's range map to Low; e.g. with the four levels, index 4
			// returns Low.
			return QualityLevels.Length > quParam1 ? QualityLevels[quParam1] : QualityLevel.Low;
		}
		
		public override void OnConfigChanged(Config.ConfigData oldConfig, Config.ConfigData newConfig)
		{
			base.OnConfigChanged(oldConfig, newConfig);
			// Same null handling as in InputManager: both configs null throws.
			if(oldConfig == null && newConfig != null || oldConfig.Quality != newConfig.Quality)
			{
				_currentQuality = newConfig.Quality;
				SetQuality();
				BroadcastQuality();
			}
		}
		
		public override void OnSceneChange(SceneChangeRequest request)
		{
			// Cleared so the next shot captures the new scene's fog as its baseline.
			_sceneFogSettings = null;
		}
		
		public override void OnSceneChanged(SceneChangeRequest request)
		{
			base.OnSceneChanged(request);

			// Newly loaded RenderBehaviours receive the current quality level.
			BroadcastQuality();
			
			// we disable light shadows if we use baked light maps on ps3 to improve performance slightly
			if (_useLowQualityLighting)
			{
				foreach (Light light in UnityEngine.Object.FindObjectsOfType(typeof(Light)))
				{
					light.shadows = LightShadows.None;
				}
			}
		}
		
		private void BroadcastQuality()
		{
			// update all RenderBehaviours
			UnityEngine.Object[] objects = UnityEngine.Object.FindObjectsOfType(typeof(RenderBehaviour));
			foreach (UnityEngine.Object tempObject in objects)
			{
				RenderBehaviour renderBehaviour = (RenderBehaviour) tempObject;
				renderBehaviour.Quality = _currentQuality;
			}
			OnQualityChanged.Invoke(this, _currentQuality);
		}
		
		public override void OnShotChanged(SceneCamera newShot)
		{
			UpdateRenderSettings(newShot);
		}

		/// <summary>
		/// Updates the render settings.
		/// </summary>
		/// <param name="newShot">The current scene camera to update the render settings for</param>
		public void UpdateRenderSettings(SceneCamera newShot)
		{
			Camera cam = newShot.Camera.camera;
			
			// Stuff required for fog shaders and image effects
			if (_currentQuality >= QualityLevel.Medium)
			{
				cam.depthTextureMode = DepthTextureMode.Depth;
			}
			else
			{
				cam.depthTextureMode = DepthTextureMode.None;
			}
			
			// Captured once per scene, before any shot override is applied, so shots without a
			// FogOverride revert to the scene's own fog.
			if(_sceneFogSettings == null)
			{
				// store current fog as engine start settings
				_sceneFogSettings = FogOverride.CopyCurrent();
			}
			FogOverride fogOverride = newShot.GetOverride<FogOverride>();
			if(fogOverride != null)
			{
				// apply new fog settings
				fogOverride.Apply();
			}
			else
			{
				// reset to initial fog settings
				_sceneFogSettings.Apply();
			}
		}
		
		/// <summary>
		/// This is the actual point where quality is set, including effects like smoothing.
		/// </summary>
		protected virtual void SetQuality()
		{
			switch (_currentQuality)
			{
				case QualityLevel.Low:
					SetLowQuality();
					break;
				case QualityLevel.Medium:
					SetMediumQuality();
					break;
				case QualityLevel.High:
					SetHighQuality();
					break;
				case QualityLevel.Ultra:
					SetUltraQuality();
					break;
			}
			
		}

		private void SetLowQuality()
		{
			// Unity quality index 0 to 3 matches the QualityLevel values Low to Ultra.
			QualitySettings.SetQualityLevel(0, true);
			if( Application.CameraManager.CurrentCamera != null )
			{
				Application.CameraManager.CurrentCamera.Camera.depthTextureMode = DepthTextureMode.None;
			}

			// Low caps shader LOD at 200; all other levels use 500.
			Shader.globalMaximumLOD = 200;
		}

		private void SetMediumQuality()
		{
			QualitySettings.SetQualityLevel(1, true);
			if( Application.CameraManager.CurrentCamera != null )
			{
				Application.CameraManager.CurrentCamera.Camera.depthTextureMode = DepthTextureMode.Depth;
			}

			Shader.globalMaximumLOD = 500;
		}

		private void SetHighQuality()
		{
			QualitySettings.SetQualityLevel(2, true);
			if( Application.CameraManager.CurrentCamera != null )
			{
				Application.CameraManager.CurrentCamera.Camera.depthTextureMode = DepthTextureMode.Depth;
			}

			Shader.globalMaximumLOD = 500;
		}

		private void SetUltraQuality()
		{
			QualitySettings.SetQualityLevel(3, true);
			if( Application.CameraManager.CurrentCamera != null )
			{
				Application.CameraManager.CurrentCamera.Camera.depthTextureMode = DepthTextureMode.Depth;
			}

			Shader.globalMaximumLOD = 500;
		}

		/// <summary>
		/// Get/Set the current rendering requirements/recommendations/suggestions
		/// </summary>
		public ImageEffectRequirement Requirements
		{
			get { return _currentReq; }
			set
			{
				_currentReq = value;
				UpdateRenderSettings(Application.CameraManager.CurrentCamera);
			}
		}
	}
}

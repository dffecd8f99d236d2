/*
 * Base for camera image effects: subclasses implement OnRenderImage and use the helpers to find
 * shaders and build materials. Init runs CheckSupport, which sets the support flag and then clears
 * it for each missing capability or unmet requirement. IsSupported adds the quality rule, and
 * GatherRequirements merges the requirements of supported effects into a caller's aggregate.
 * PlayAnimation opens a time window; UpdateAnimation, called each frame, turns it into 0–1
 * progress for UpdateFxParams, then finalizes and fires the callback.
 */
using UnityEngine;
using GalsaNia.UnityPlugins.Game.Behaviours.Cameras.FX;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras.FX
{
	public abstract class ImageEffectImplementation
	{
		public abstract void OnRenderImage (RenderTexture source, RenderTexture destination, QualityManager.QualityLevel quality, Camera cam);

		protected bool _supportHDRTextures = true;
		protected bool _supportDX11 = false;
		protected bool _isSupported = true;
		protected bool _isEnabled = false;
		protected bool _isLowQuality = false;

		/// <summary>
		/// CheckSupport reads the HDR and Depth flags of this instance, so they have to be set
		/// before Init for the checks to cover them.
		/// </summary>
		private ImageEffectRequirement _requirement = new ImageEffectRequirement();
		
		public ImageEffectRequirement Requirement {
			get {
				return _requirement;
			}
		}
		
		public ImageEffectImplementation(bool supportsLowQuality)
		{
			_isLowQuality = supportsLowQuality;
		}
		
		public bool Enabled {
			get	{
				return _isEnabled;
			}
			set {
				_isEnabled = value;	
			}
		}
		
		public virtual void Init() {
			Debug.Log("image effect init: "+GetType().Name);
			CheckSupport();
		}
		
		/// <summary>
		/// False once a support check has failed. Otherwise it is false only at Low quality for an
		/// effect constructed with false; the same effect returns true at any other level.
		/// </summary>
		public virtual bool IsSupported (QualityManager.QualityLevel quality) {
			if (!_isSupported) {
				return false;
			}
			else if (_isLowQuality || quality != QualityManager.QualityLevel.Low) {
				return true;
			}
			else 
				return false;
		}
		
		/// <summary>
		/// Returns null and marks the effect unsupported when Shader.Find finds nothing or the
		/// shader cannot run on this GPU.
		/// </summary>
		protected Shader FindAndCheckShader(string shaderName)
		{
			var shader	= Shader.Find(shaderName);
			if(shader == null) {
				Debug.LogWarning(shaderName+ " not found!");
				NotSupported();
				return null;
			}
			else if(!shader.isSupported) {
				Debug.LogWarning(shaderName+ " is not supported!");
				NotSupported();
				return null;
			}
			else {
				return shader;
			}
		}
		
		/// <summary>
		/// Reuses m2Create when it already wraps this supported shader, and otherwise builds a new
		/// Material. A missing shader disables the effect and an unsupported one marks it
		/// unsupported; both return null.
		/// </summary>
		public Material CheckShaderAndCreateMaterial(Shader shader, Material m2Create)
		{
			if (!shader) {
				Debug.LogWarning("Missing shader in " + ToString ());
				_isEnabled = false;
				return null;
			}
			
			if (shader.isSupported && m2Create && m2Create.shader == shader) {
				return m2Create;
			}
			
			if (!shader.isSupported) {
				NotSupported();
				Debug.LogWarning("The shader " + shader.ToString() + " on effect "+ToString()+" is not supported on this platform!");
				return null;
			}
			else {
				m2Create = new Material(shader);
				if (m2Create) {
					return m2Create;
				}
				else {
					NotSupported();
					Debug.LogWarning("Couldn't create material with shader " + shader.ToString() + " on effect "+ToString()+"!");
					return null;
				}
			}
		}
		
		/// <summary>
		/// Same reuse-or-create rule as CheckShaderAndCreateMaterial, but failures only return null
		/// and leave the enabled and supported flags untouched.
		/// </summary>
		public Material CreateMaterial (Shader s, Material m2Create)
		{
			if (! s) {
				Debug.Log("Missing shader in " + ToString ());
				return null;
			}
			
			if (m2Create && (m2Create.shader == s) && (s.isSupported)) 
				return m2Create;
			
			if (!s.isSupported) {
				return null;
			}
			else {
				m2Create = new Material(s);
				if (m2Create) {
					return m2Create;
				}
				else {
					return null;
				}
			}
		}
		
		public virtual bool CheckSupport() {
			_isSupported = true;
			_supportHDRTextures = SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGBHalf);
			_supportDX11 = SystemInfo.graphicsShaderLevel >= 50 && SystemInfo.supportsComputeShaders;

			if(!SystemInfo.supportsImageEffects) {
				NotSupported();
			}
			
			if(!SystemInfo.supportsImageEffects || !SystemInfo.supportsRenderTextures) {
				NotSupported();
			}
			
			if(_requirement.HDR && !_supportHDRTextures) {
				NotSupported();
			}
			
			if(_requirement.Depth && !SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.Depth)) {
				NotSupported();
			}
			return _isSupported;
		}
		
		public virtual void GatherRequirements(QualityManager.QualityLevel quality, ImageEffectRequirement req) {
			if(IsSupported(quality)) {
				req.Combine(_requirement);
			}
		}
		
		public void NotSupported () {
			if(_isSupported) {
				_isSupported = false;
			}
		}
		
		protected bool IsStandalonePc()
		{
			switch(Application.platform) {
			case RuntimePlatform.OSXEditor:
			case RuntimePlatform.OSXPlayer:
			case RuntimePlatform.WindowsPlayer:
			case RuntimePlatform.WindowsEditor:
			case RuntimePlatform.LinuxPlayer:
				return true;			
			}
			return false;
		}
		
		protected bool IsConsole()
		{
			switch(Application.platform) {
			case RuntimePlatform.PS3:
			case RuntimePlatform.XBOX360:
				return true;			
			default:
				return false;
			}
		}

		private AnimationFinishedCallback animationFinished;
		private float startTime;
		private float endTime;

		public virtual void PlayAnimation(object effectParameters, float tweenDuration, AnimationFinishedCallback callback)
		{
			// Any callback still pending from an earlier animation is invoked and dropped before
			// the new one is stored.
			NotifyFinished();
			startTime = Time.time;
			endTime = Time.time + tweenDuration;
			animationFinished = callback;
		}

		public virtual void UpdateAnimation()
		{
			if (animationFinished != null)
			{
				if (Time.time < endTime)
				{
					// Normalized progress: with startTime 2, endTime 4 and Time.time 3, t is 0.5.
					float time = (Time.time - startTime) / (endTime - startTime);
					UpdateFxParams(time);
				}
				else
				{
					// A zero duration lands here on the first update, so the division above never
					// sees endTime equal to startTime. The last value is forced to exactly 1.
					UpdateFxParams(1.0f);
					FinalizeFxParams();
					NotifyFinished();
				}
			}
		}

		protected virtual void NotifyFinished()
		{
			if (animationFinished != null)
			{
				animationFinished();
			}
			animationFinished = null;
		}

		protected virtual void UpdateFxParams(float t)
		{
		}

		protected virtual void FinalizeFxParams()
		{

		}
	}

}

/*
 * Always reports High quality. Instead of switching Unity quality levels, it only enables the
 * depth texture on the current camera, if there is one, and caps shader LOD at 500.
 */
namespace GalsaNia.UnityPlugins.Game.ApplicationComponents.PS3
{
	using UnityEngine;

	public class Ps3QualityManager : QualityManager
	{
		public Ps3QualityManager(AbstractGameApplication application) : base(application) {}

		public override QualityLevel GetCurrentQualityLevel()
		{
			return QualityLevel.High;
		}
		
		protected override void SetQuality()
		{
			if( Application.CameraManager.CurrentCamera != null )
			{
				Application.CameraManager.CurrentCamera.Camera.depthTextureMode = DepthTextureMode.Depth;
			}
			Shader.globalMaximumLOD = 500;
		}
	}
}

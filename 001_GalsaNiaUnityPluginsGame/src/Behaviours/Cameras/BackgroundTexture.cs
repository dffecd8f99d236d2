/*
 * After its camera has rendered, draws the assigned texture stretched across the whole screen in
 * pixel coordinates.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras
{
	[AddComponentMenu("Example Studio/Camera/Background Texture")]
	[RequireComponent (typeof (Camera))]
	public class BackgroundTexture : MonoBehaviour
	{

		/// Background Texture
		/// Defaults to no background texture.
		public Texture texture;

		void OnPostRender ()
		{
			GL.PushMatrix();
			// Passing 0 as the top puts the origin at the top-left, matching the Rect below; Push
			// and Pop restore the GL matrices afterwards.
			GL.LoadPixelMatrix(0, Screen.width, Screen.height, 0);
			Graphics.DrawTexture(new Rect(0,0,Screen.width, Screen.height), texture);
			GL.PopMatrix();
		}
	}
}

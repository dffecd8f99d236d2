using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras
{
	/// <summary>
	/// Camera track sampling for the focus system; a track position is a float along the track.
	/// </summary>
	public interface IFocusHost
	{
		//current track position of target x track position
		float GetBestTrackPos(Vector3 target);
		/// <summary>
		/// Both out values are always assigned for the given track position.
		/// </summary>
		void SampleTrack(float trackPos, out Vector3 camPosition, out Quaternion camRotation);
		Vector3 GetFocusTargetPosition(bool smooth);
	}

}

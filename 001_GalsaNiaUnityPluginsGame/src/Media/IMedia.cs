/*
 * Internal playback contract: initialise, then play, pause or stop, and query whether media is
 * playing.
 */
namespace GalsaNia.UnityPlugins.Game.Media
{
	internal interface IMedia
	{
		void Init();
		void Play();
		void Pause();
		void Stop();
		bool isPlaying { get; }
	}
}

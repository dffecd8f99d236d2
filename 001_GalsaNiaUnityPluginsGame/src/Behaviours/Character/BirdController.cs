/*
 * Avatar controller on a SimpleMecaWrapper with IdleIsAbortable off; after base setup, path
 * steering stops at 0.2 and keeps its speed when off the path.
 */
namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
	class BirdController : AvatarController
	{
		public override void Start()
		{
			base.Start();
			_pathSteering.StopDistance = 0.2f;
			_pathSteering.ReduceSpeedWhenOffPath = false;
		}

		public override IMecaWrapper CreateMecaWrapper()
		{
			return new SimpleMecaWrapper() { IdleIsAbortable = false };
		}
	}
}

/*
 * Constrains the controller by installing a Ps3InputProvider with the given axis and button
 * indices, without logging.
 */
namespace GalsaNia.UnityPlugins.Game.ApplicationComponents.PS3
{
	using InputProvider;

	public class Ps3InputManager : InputManager
	{
		public Ps3InputManager(AbstractGameApplication application) : base(application) {}
		
		internal override void ConstrainController(int axisIndex, int buttonIndex)
		{
			_inputPovider = new Ps3InputProvider(axisIndex, buttonIndex);
		}
	}
}

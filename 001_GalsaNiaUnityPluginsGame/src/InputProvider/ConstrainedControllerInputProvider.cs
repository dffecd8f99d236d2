using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.InputProvider {

  /// <summary>
  /// This class implements unique input providers per controller.
  /// It extends the <see cref="ControllerInputProvider" />.
  /// </summary>
  public class ConstrainedControllerInputProvider : ControllerInputProvider {

    /// <summary>
    /// The index on which the axes should be based on, i.e. axis [index] [axis].
    /// </summary>
    protected int _axisIndex;
    /// <summary>
    /// The button index offset for all the buttons, i.e. joybutton[index + (0-16)]
    /// </summary>
    protected int _buttonIndex;

    private string _constrained_main_axis_x;
    private string _constrained_main_axis_y;
    private string _constrained_secondary_axis_x;
    private string _constrained_secondary_axis_y;
    /// <summary>
    /// The constrained triggerAxisA.
    /// </summary>
    protected string _constrained_trigger_axis; 

    /// <summary>
    /// Instantiates this <see cref="ControllerInputProvider" /> with an axis and button index.
    /// </summary>
    /// <param name="axisIndex">The axis index</param>
    /// <param name="buttonIndex">The button index</param>
    public ConstrainedControllerInputProvider(int axisIndex, int buttonIndex) {
      _axisIndex = axisIndex;
      _buttonIndex = buttonIndex;

      // The name format is "Axis <index> <n>"; for example, index 2 gives "Axis 2 1", and every
      // such name has to be defined in the input settings.
      _constrained_main_axis_x = "Axis " + _axisIndex + " 1";
      _constrained_main_axis_y = "Axis " + _axisIndex + " 2";
      _constrained_secondary_axis_x = "Axis " + _axisIndex + " 4";
      _constrained_secondary_axis_y = "Axis " + _axisIndex + " 5";
      _constrained_trigger_axis = "Axis " + _axisIndex + " 3";
    }

    /// <summary>
    /// An overridden method to handle the new button indices.
    /// </summary>
    /// <param name="action">The action</param>
    /// <param name="code">The KeyCode</param>
    protected override void MapAction(InputAction action, KeyCode code) {
      // KeyCode values are offset by 20 per index, which matches the spacing of Unity's
      // Joystick<N>Button blocks; for example, JoystickButton0 with index 1 becomes
      // Joystick1Button0. Non-joystick codes such as F12 are shifted as well.
      code += 20 * _buttonIndex;
      base.MapAction(action, code);
    } 

    /// <summary>
    /// Gets the vector representing the main axis.
    /// </summary>
    /// <returns>The vector</returns>
    public override Vector2 GetMainVector() {
      return new Vector2(Input.GetAxis(_constrained_main_axis_x), Input.GetAxis(_constrained_main_axis_y));
    }

    /// <summary>
    /// Gets the vector representing the secondary axis.
    /// </summary>
    /// <returns>The vector</returns>
    public override Vector2 GetSecondaryVector() {
      return new Vector2(Input.GetAxis(_constrained_secondary_axis_x),
        Input.GetAxis(_constrained_secondary_axis_y));
    }

    /// <summary>
    /// Returns the right trigger value - left trigger value in the range from -1 to 1
    /// </summary>
    /// <returns>The trigger axis value</returns>
    public override float GetTriggerAxis() {
      return Input.GetAxis(_constrained_trigger_axis);
    }
  }
}

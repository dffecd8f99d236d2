using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.InputProvider {

  /// <summary>
  /// This class implements the controller / keyboard inteface for the playstation3.
  /// </summary>
  public class Ps3InputProvider : ConstrainedControllerInputProvider {
    private string _triggerAxisA;
    private string _triggerAxisB;

    /// <summary>
    /// Instantiates this <see cref="ControllerInputProvider" /> with an axis and button index.
    /// </summary>
    /// <param name="axisIndex">The axis index</param>
    /// <param name="buttonIndex">The button index</param>
    public Ps3InputProvider(int axisIndex, int buttonIndex)
      : base(axisIndex, buttonIndex) {
      // Axes 9 and 10 are read separately, and the difference between them gives a value in -1..1.
      _triggerAxisA = "Axis " + axisIndex + " 9";
      _triggerAxisB = "Axis " + axisIndex + " 10";
    }

    /// <summary>
    /// Returns the right trigger value - left trigger value in the range from -1 to 1
    /// </summary>
    /// <returns>The trigger axis value</returns>
    public override float GetTriggerAxis() {
      float triggerA = Input.GetAxis(_triggerAxisA);
      float triggerB = Input.GetAxis(_triggerAxisB);
      return triggerA - triggerB;
    }
  }
}

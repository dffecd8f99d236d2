using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.InputProvider {

  /// <summary>
  /// This class implements the controller / keyboard inteface for the playstation4.
  /// </summary>
  public class PS4InputProvider : ConstrainedControllerInputProvider {

    /// <summary>
    /// This axis name has no controller index in it, unlike the constrained names.
    /// </summary>
    private string _ps4_trigger_axis = "PS4 Axis 8";

    /// <summary>
    /// Instantiates this <see cref="ConstrainedControllerInputProvider" /> using a fixed axis and button index.
    /// </summary>
    public PS4InputProvider() : base(0, 1) {
    }

    /// <summary>
    /// Gets the value from the trigger axis.
    /// </summary>
    /// <returns>The trigger axis value</returns>
    public override float GetTriggerAxis() {
      float triggerA = Input.GetAxis(_constrained_trigger_axis);
      float triggerB = Input.GetAxis(_ps4_trigger_axis);
      // The trigger value is the sum of the constrained axis 3 and this axis, so it can go beyond
      // 1 when both are nonzero.
      return triggerA + triggerB;
    }
  }
}

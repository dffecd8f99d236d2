using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.InputProvider {

  /// <summary>
  /// This class implements handling of mainly xbox360 controllers.
  /// </summary>
  public class ControllerInputProvider : AbstractInputProvider {
    /// <summary>
    /// These axis names must exist in Unity's input settings; if one is missing, Input.GetAxis
    /// throws at runtime.
    /// </summary>
    private const string MAIN_AXIS_X = "Axis 1";
    private const string MAIN_AXIS_Y = "Axis 2";
    private const string SECONDARY_AXIS_X = "Axis 4";
    private const string SECONDARY_AXIS_Y = "Axis 5";
    private const string TRIGGER_AXIS = "Axis 3";

    /// <summary>
    /// Updates the action state for this controller.
    /// </summary>
    public override void Update() {
      base.Update();
      UpdateActionMapping();
    }

    /// <summary>
    /// Updates the action state.
    /// </summary>
    private void UpdateActionMapping() {
      // The same button drives two actions (MainAction and SelectAction both use A), so both bits
      // are set from a single press.
      MapAction(InputAction.MainAction, KeyCode.JoystickButton0); // A
      MapAction(InputAction.SecondaryAction, KeyCode.JoystickButton1); // B
      MapAction(InputAction.SelectAction, KeyCode.JoystickButton0); // A
      MapAction(InputAction.BackAction, KeyCode.JoystickButton1); // B
      MapAction(InputAction.PreviousAction, KeyCode.JoystickButton4); // LB
      MapAction(InputAction.NextAction, KeyCode.JoystickButton5); // RB
      MapAction(InputAction.InvetoryAction, KeyCode.JoystickButton3); // Y
      MapAction(InputAction.HotspotAction, KeyCode.JoystickButton2); // X
      MapAction(InputAction.NotebookAction, KeyCode.JoystickButton6); // Back
      MapAction(InputAction.EscapeAction, KeyCode.JoystickButton7); // Start
      // F12 is a keyboard key, so the derived per-controller offset also shifts it, because only
      // the enum value is changed there.
      MapAction(InputAction.BugreportAction, KeyCode.F12);
    }

    /// <summary>
    /// Gets the vector representing the main axis.
    /// </summary>
    /// <returns>The vector</returns>
    public override Vector2 GetMainVector() {
      return new Vector2(Input.GetAxis(MAIN_AXIS_X), Input.GetAxis(MAIN_AXIS_Y));
    }

    /// <summary>
    /// Gets the vector representing the secondary axis.
    /// </summary>
    /// <returns>The vector</returns>
    public override Vector2 GetSecondaryVector() {
      return new Vector2(Input.GetAxis(SECONDARY_AXIS_X), Input.GetAxis(SECONDARY_AXIS_Y));
    }

    /// <summary>
    /// Gets the the vector representing the current trigger axis.
    /// </summary>
    /// <returns>The vector</returns>
    public override float GetTriggerAxis() {
      return Input.GetAxis(TRIGGER_AXIS);
    }

    /// <summary>
    /// Since there is no cursor in an xbox controller based game, this method will return null.
    /// </summary>
    /// <returns>Null / empty</returns>
    public override Vector2? GetCursorPosition() {
      // Callers have to handle null, because controller input has no pointer.
      return null;
    }
  }
}

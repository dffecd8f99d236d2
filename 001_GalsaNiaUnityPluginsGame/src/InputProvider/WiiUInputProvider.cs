using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.InputProvider {

  /// <summary>
  /// This class implements the controller / keyboard inteface for the Nintendo Wii U.
  /// </summary>
  public class WiiUInputProvider : AbstractInputProvider {
    /// <summary>
    /// The axis names are fixed to controller 1.
    /// </summary>
    private const string MAIN_AXIS_X = "Axis 1 1";
    private const string MAIN_AXIS_Y = "Axis 1 2";
    private const string SECONDARY_AXIS_X = "Axis 1 3";
    private const string SECONDARY_AXIS_Y = "Axis 1 4";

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
      // In the editor a standard desktop pad layout is used; there is no bug report or screen
      // switch mapping in that case.
      if(Application.isEditor) {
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
      }
      else {
      // On the device, buttons are read from joystick 2 with that platform's button numbers.
      MapAction(InputAction.MainAction, KeyCode.Joystick2Button2);
      MapAction(InputAction.SecondaryAction, KeyCode.Joystick2Button1);
      MapAction(InputAction.SelectAction, KeyCode.Joystick2Button2);
      MapAction(InputAction.BackAction, KeyCode.Joystick2Button1);
      MapAction(InputAction.PreviousAction, KeyCode.Joystick2Button13);
      MapAction(InputAction.NextAction, KeyCode.Joystick2Button14);
      MapAction(InputAction.InvetoryAction, KeyCode.Joystick2Button3);
      MapAction(InputAction.HotspotAction, KeyCode.Joystick2Button4);
      // Button 6 is used for NotebookAction here and also for the right trigger in GetTriggerAxis,
      // so pressing it reports both.
      MapAction(InputAction.NotebookAction, KeyCode.Joystick2Button6);
      MapAction(InputAction.EscapeAction, KeyCode.Joystick2Button8);
      MapAction(InputAction.BugreportAction, KeyCode.F12);
      MapAction(InputAction.SwitchScreensAction, KeyCode.Joystick2Button7);
      }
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
      // Both secondary axes are negated to flip their direction.
      return new Vector2(-Input.GetAxis(SECONDARY_AXIS_X), -Input.GetAxis(SECONDARY_AXIS_Y));
    }

    /// <summary>
    /// Gets the vector representing the current trigger axis.
    /// </summary>
    /// <returns>The vector</returns>
    public override float GetTriggerAxis() {
      float result = 0;
      // The triggers are digital, so the result is only -1, 0 or 1, and it is 0 when both are
      // held.
      if(Input.GetKey(KeyCode.Joystick2Button5)) { // left trigger
        result -= 1;
      }
      if(Input.GetKey(KeyCode.Joystick2Button6)) { // right trigger
        result += 1;
      }
      return result;
    }

    /// <summary>
    /// Since there is no cursor in an xbox controller based game, this method will return null.
    /// </summary>
    /// <returns>Null / empty</returns>
    public override Vector2? GetCursorPosition() {
      return null;
    }
  }
}

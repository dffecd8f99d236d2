using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.InputProvider {

  /// <summary>
  /// Base class of all input providers. It collects the actions that were activated,
  /// are active or were deactivated in the current frame as bit flags.
  /// </summary>
  public abstract class AbstractInputProvider {

    /// <summary>
    /// The actions that were activated in this frame.
    /// </summary>
    protected int activatedActions;
    /// <summary>
    /// The actions that are active in this frame.
    /// </summary>
    protected int activeActions;
    /// <summary>
    /// The actions that were deactivated in this frame.
    /// </summary>
    protected int deactivatedActions;

    /// <summary>
    /// Gets the vector representing the main axis.
    /// </summary>
    /// <returns>The vector</returns>
    public abstract Vector2 GetMainVector();

    /// <summary>
    /// Gets the vector representing the secondary axis.
    /// </summary>
    /// <returns>The vector</returns>
    public abstract Vector2 GetSecondaryVector();

    /// <summary>
    /// Gets the value of the trigger axis.
    /// </summary>
    /// <returns>The trigger axis value</returns>
    public abstract float GetTriggerAxis();

    /// <summary>
    /// Gets the cursor position, null if there is no cursor.
    /// </summary>
    /// <returns>The cursor position</returns>
    public abstract Vector2? GetCursorPosition();

    /// <summary>
    /// Resets the action state for the new frame.
    /// </summary>
    public virtual void Update() {
      // These three masks only hold state for a single frame, so Update must run once per frame
      // before any IsAction query; derived classes call this first and then OR in new bits.
      activatedActions = 0;
      activeActions = 0;
      deactivatedActions = 0;
    }

    /// <summary>
    /// Checks if the action was activated in this frame.
    /// </summary>
    /// <param name="action">The action</param>
    /// <returns><c>true</c> if activated</returns>
    public virtual bool IsActionActivated(InputAction action) {
      // Each InputAction value is used as a bit mask, so the values must be distinct powers of two
      // for the tests to be exact.
      return (activatedActions & (int)action) != 0;
    }

    /// <summary>
    /// Checks if the action is active in this frame.
    /// </summary>
    /// <param name="action">The action</param>
    /// <returns><c>true</c> if active</returns>
    public virtual bool IsActionActive(InputAction action) {
      return (activeActions & (int)action) != 0;
    }

    /// <summary>
    /// Checks if the action was deactivated in this frame.
    /// </summary>
    /// <param name="action">The action</param>
    /// <returns><c>true</c> if deactivated</returns>
    public virtual bool IsActionDeactivated(InputAction action) {
      return (deactivatedActions & (int)action) != 0;
    }

    /// <summary>
    /// Maps the state of a key to an action.
    /// </summary>
    /// <param name="action">The action</param>
    /// <param name="code">The KeyCode</param>
    protected virtual void MapAction(InputAction action, KeyCode code) {
      if(Input.GetKeyDown(code)) {
        // A press and a release in the same frame can both set bits; activated and active are
        // usually set together on the first frame of a press.
        activatedActions |= (int)action;
      }
      if(Input.GetKey(code)) {
        activeActions |= (int)action;
      }
      if(Input.GetKeyUp(code)) {
        deactivatedActions |= (int)action;
      }
    }

    /// <summary>
    /// Maps the state of a mouse button to an action.
    /// </summary>
    /// <param name="action">The action</param>
    /// <param name="mouseButton">The mouse button</param>
    protected virtual void MapAction(InputAction action, int mouseButton) {
      // Mouse buttons are numbered as in Unity, starting at 0 for the left button.
      if(Input.GetMouseButtonDown(mouseButton)) {
        activatedActions |= (int)action;
      }
      if(Input.GetMouseButton(mouseButton)) {
        activeActions |= (int)action;
      }
      if(Input.GetMouseButtonUp(mouseButton)) {
        deactivatedActions |= (int)action;
      }
    }

    /// <summary>
    /// Checks if any action was activated in this frame.
    /// </summary>
    /// <returns><c>true</c> if any action was activated</returns>
    internal bool HasActiveActions() {
      // This looks only at newly activated actions; a key that is held down does not count.
      return activatedActions != 0;
    }
  }
}

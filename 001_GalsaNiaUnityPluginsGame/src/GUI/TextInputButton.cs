using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI {
  /// <summary>
  /// A label button whose text can be typed into once it is selected and clicked again; while
  /// editing, a '|' cursor character is added to Text itself.
  /// </summary>
  public class TextInputButton : LabelButton {
    private bool _editable;
    /// <summary>
    /// Set true to make this text field editable.
    /// </summary>
    public bool Editable {
      get { return _editable; }
      set { _editable = value; }
    }

    private bool _editMode;
    /// <summary>
    /// Set true to enter editmode.
    /// </summary>
    public bool EditMode {
      get { return _editMode; }

      set {
        // The cursor must be stripped while the old mode is still in effect, and it is re-added
        // only if the new mode shows it; otherwise a stray '|' would stay in Text.
        if(value != _editMode && _editable) {
          // remove the blinking cursor when leaving edit mode
          if(CursorVisible) {
            Backspace();
          }

          _editMode = value;
          // Resetting the timer starts a new edit with the cursor visible.
          _blinkTimer = 0;

          if(CursorVisible)
            Append('|');
        }
      }
    }

    /// <summary>
    /// A negative value means there is no limit.
    /// </summary>
    private int _maxChars = -1;
    /// <summary>
    /// Max chars of a text input field.
    /// By default this is -1 which means there is no limitation.
    /// </summary>
    public int MaxChars {
      set {
        if(_maxChars != value) {
          _maxChars = value;
        }
      }
    }

    // Blink frequency is 2 blinks every second
    private float _blinkFrequency = 2.0f;
    private float _blinkTimer;

    /// <summary>
    /// True while the blinking cursor is shown after the text.
    /// </summary>
    private bool CursorVisible {
      get {
        // With a frequency of 2 the cycle lasts 0.5 s; for example, a timer of 0.3 gives a phase
        // of 0.6 and a progress of 0.6, so the cursor is hidden.
        float phase = _blinkTimer * _blinkFrequency;
        float blinkProg = phase - Mathf.Floor(phase);
        return _editMode && blinkProg < 0.5f;
      }
    }

    public TextInputButton(string name)
      : base(name) {
    }

    public override void Update(float deltaTime) {
      base.Update(deltaTime);

      if(EditMode) {
        // Typed input is only handled when the cursor toggles or keys arrive, so Text is rewritten
        // only when something has changed.
        bool wasVisible = CursorVisible;
        // update blinking cursor
        _blinkTimer += deltaTime;

        if(wasVisible != CursorVisible ||
           !string.IsNullOrEmpty(Input.inputString)) {

          // The cursor character is removed before typed characters are applied, so that input
          // lands after the real text.
          if(wasVisible)
            Backspace();

          foreach(char input in Input.inputString) {
            // Character 8 is the backspace that Unity puts into inputString.
            if(input == 8) { // Backspace
              Backspace();
            }
            else if(input == '\n' || input == '\r') { // Enter
              // This sets the field directly rather than EditMode, and returns early, so the
              // cursor was already removed and later characters in this frame are dropped.
              _editMode = false;
              return;
            }
            else if(_maxChars < 0 || Text.Length <= _maxChars) {
              Append(input);
            }
          }

          if(CursorVisible)
            Append('|');
        }
      }
    }

    /// <summary>
    /// Changes the current state.
    /// </summary>
    /// <param name="newState">New state</param>
    protected override void ChangeState(LabelButton.State newState) {
      base.ChangeState(newState);

      // Leaving the Selected state ends editing, which strips the cursor through the EditMode
      // setter.
      if(CurrentState != State.Selected) {
        EditMode = false;
      }
    }

    /// <summary>
    /// Triggers if the button has been clicked.
    /// </summary>
    /// <returns><c>true</c> if successfully triggered.</returns>
    internal override bool Click() {
      // The state is read before base.Click, so only a second click on an already selected button
      // starts editing.
      bool wasSelected = CurrentState == State.Selected;

      if(wasSelected) {
        EditMode = true;
      }

      return base.Click();
    }

    /// <summary>
    /// Appends a char to the text.
    /// </summary>
    /// <param name="c">Char to append</param>
    private void Append(char c) {
      Debug.Log("Button " + Name + " appends: " + c);
      Text = Text + c;
    }

    /// <summary>
    /// Removes last char if not empty.
    /// </summary>
    private void Backspace() {
      Debug.Log("Button " + Name + " receives 'backspace'!");
      // On empty text nothing happens.
      if(Text.Length > 0) {
        Text = Text.Substring(0, Text.Length - 1);
      }
    }
  }
}

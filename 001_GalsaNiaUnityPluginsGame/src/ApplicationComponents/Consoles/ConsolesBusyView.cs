/*
 * Adds a rotating localized hint message and separate saving and loading labels to the busy
 * overlay. SetTargetedChapter fills the message pool, ShowLoading for a chapter load shows the
 * message and picks the first one, OnUpdate counts _time down each frame and picks another message
 * once it reaches zero, and HideLoading stops the rotation. While installing, a fixed message
 * replaces the rotation. SetProgress writes a percentage and optional remaining time into the
 * loading label.
 */
using System;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Effects;
using GalsaNia.UnityPlugins.Game.View;
using GalsaNia.Game.Core.Util;

using GuiLayer = GalsaNia.UnityPlugins.Game.ApplicationComponents.GuiSystem.Layer;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents.Consoles
{
  [RequireApplicationComponent(typeof(GuiSystem))]
  public class ConsolesBusyView : BusyView
  {
    #region Fields
    /// <summary>
    /// Seconds a message stays up before OnUpdate tries to pick another.
    /// </summary>
    private const float TIME_TO_NEXT_TEXT = 5f;
    
    /// <summary>
    /// Pool of localized messages, replaced on every SetTargetedChapter call.
    /// </summary>
    private string[] _msgs;
    private Label _msg;
    private Label _saving;
    private Label _loading;
    /// <summary>
    /// -1 means rotation is stopped; a positive value is the seconds left; zero or below makes
    /// OnUpdate try a new pick.
    /// </summary>
    private float _time = -1f;
    /// <summary>
    /// -1 means no message has been chosen, so the next random pick always counts as new.
    /// </summary>
    private int _current = -1;
    #endregion Fields

    #region Construction
    public ConsolesBusyView(AbstractGameApplication application) : base(application) { }

    public override void Init()
    {
      InitMessage();
      base.Init();
    }

    protected override void InitSaving(Drawable parent)
    {
      base.InitSaving(parent);
      _saving = Application.GuiElementFactory.CreatePropertyBound<Label>(typeof(BusyView).Name + @"/Saving", parent);
      _saving.ZDepth = parent.ZDepth - 1;
      
      // When the parent's hide effect finishes, the saving label is hidden with it.
      parent.OnEffectDone += (sender, args) =>
      {
        if (args.Value == "hide") _saving.Hide(false);
      };
      
    }

    protected override void InitLoading(Drawable parent)
    {
      base.InitLoading(parent);
      _loading = Application.GuiElementFactory.CreatePropertyBound<Label>(typeof(BusyView).Name + @"/Loading", parent);
      _loading.ZDepth = parent.ZDepth - 1;
      parent.OnEffectDone += (sender, args) =>
      {
        // Any finished effect on the loading parent refreshes the scroll position; only "hide"
        // also hides the label.
        UpdateScrollPosition();
        if (args.Value == "hide") _loading.Hide(false);
      };
    }

    private void InitMessage()
    {
      _msg = Application.GuiElementFactory.CreatePropertyBound<Label>(GetType().Name + "/Message", Application.GuiSystem.SafeFrame);
      _msg.ZDepth = GuiSystem.LayerToZDepth(GuiLayer.Busy);
      _msg.AddShowEffect(EffectFactory.AlphaFadeIn(0.5f, true, true));
      _msg.AddHideEffect(EffectFactory.AlphaFadeOut(0.5f, true, true));
      _msg.ChunkProvider = Application.GuiElementFactory.CreateChunkProviderForLabel(_msg);
    }
    #endregion Construction

    #region Changing State
    public override void SetTargetedChapter(string chapter)
    {
      base.SetTargetedChapter(chapter);

      // The chapter must have at least three characters; for example "e04c02" asks for
      // "busy_common" and "busy_e04".
      _msgs = Application.ResourceManager.GetLocalizedStrings(new string[] { @"busy_common", @"busy_"+chapter.Substring(0,3) });
    }
    #endregion Changing State

    public override void OnUpdate()
    {
      base.OnUpdate();
      // A stopped rotation leaves the current text in place.
      if (_time == -1)
      {
        return;
      }
      if (_time > 0)
      {
        _time -= Application.GuiSystem.DeltaTime;
        return;
      }

      UpdateMessage();
    }

    private void UpdateMessage()
    {
      // During installation the fixed installing message set in ShowLoading must not be replaced.
      if (_IsSet(Cause.Installing))
      {
        return;
      }
      if (_msgs.Length == 0)
      {
        return;
      }

      // Range is exclusive at the top, so n is 0 to Length-1. If n repeats _current, nothing
      // changes and _time stays at or below zero, so OnUpdate tries again on the next frame. With
      // a single message, that retry happens on every frame after the first pick.
      var n = UnityEngine.Random.Range(0, _msgs.Length); // can be _current
      if (n != _current)
      {
        _current = n;
        _msg.Text = _msgs[n];
        _time = TIME_TO_NEXT_TEXT;
      }
    }

    #region Showing/Hiding GUI
    protected override void ShowSaving(Cause cause)
    {
      base.ShowSaving(cause);
      _saving.Show(false);
    }
    protected override void ShowLoading(Cause cause)
    {
      base.ShowLoading(cause);

      _loading.Show(false);
      // Installing swaps the label key and shows a fixed message instead of rotating hints.
      if (cause == Cause.Installing)
      {
        _loading.LocaKey = @"busy_installing";
        _msg.Text = Application.ResourceManager.GetLocalizedString(@"busy_installing_msg");
        if (!_msg.Visible)
        {
          _msg.Show(true);
        }
      }
      else
      {
        _loading.LocaKey = @"busy_loading";
      }

      if (cause == Cause.LoadingChapter)
      {
        _msg.Show(true);

        // Resetting _current makes the first pick succeed and starts the 5-second timer.
        _current = -1;
        UpdateMessage();
      }
    }

    protected override void HideLoading(Cause cause)
    {
      base.HideLoading(cause);
      // A message still in its blocking fade-in is hidden as well, and the rotation timer is
      // always stopped.
      if (_msg.Visible)
      {
        _msg.Hide(true);
      }
      _time = -1;
    }


    internal void SetProgress(int value, long eta = 0)
    {
      string progress = value.ToString() + " %";
      // The time is shown only for a positive ETA under one day (86400 seconds).
      if (eta > 0 && eta < 24*60*60)
      {
        progress += " (" + FormatTime((int) eta) + ")";
      }
      _loading.Text = progress;
    }

    private string FormatTime(int seconds)
    {
      TimeSpan t = new TimeSpan(0, 0, seconds);
      // Minutes and seconds are padded by ToString("00") before formatting; for example 3725
      // seconds gives "1:02:05".
      return string.Format("{0:0}:{1:00}:{2:00}", (int)t.TotalHours, t.Minutes.ToString("00"), t.Seconds.ToString("00"));
    }
    #endregion Showing/Hiding GUI
  }
}

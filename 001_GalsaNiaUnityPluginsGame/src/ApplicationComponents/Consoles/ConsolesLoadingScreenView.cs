/*
 * A console loading screen that feeds installation progress to the busy view and lets the back
 * action cancel an installation. Init resolves the loader and busy view before base
 * initialization. Show and Hide register and unregister the back handler at priority 50.
 */
using GalsaNia.UnityPlugins.Game.View;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.InputProvider;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents.Consoles
{
  public class ConsolesLoadingScreenView : LoadingScreenView
  {
    private AbstractStreamingChapterLoader _loader;
    private ConsolesBusyView _busyView;

    public ConsolesLoadingScreenView(AbstractGameApplication application) : base(application) { }

    public override void Init()
    {
      // Both as-casts give null for other types, and OnUpdate and OnBackAction use the results
      // without checks.
      _loader = Application.ChapterLoader as AbstractStreamingChapterLoader;
      _busyView = Application.BusyView as ConsolesBusyView;

      base.Init();
    }

    protected override void Show()
    {
      base.Show();
      Application.InputManager.RegisterAction(InputAction.BackAction, OnBackAction, 50);
    }

    protected override void Hide()
    {
      base.Hide();
      Application.InputManager.UnRegisterAction(InputAction.BackAction, OnBackAction, 50);
    }

    public override void OnUpdate()
    {
      base.OnUpdate();
      if (_loader.IsInstalling && _loader.IsProgressSupported)
      {
        // An ETA of 0 makes SetProgress leave out the time part.
        _busyView.SetProgress(_loader.LoadedStreamingEpisode.Progress, _loader.IsEtaSupported ? _loader.LoadedStreamingEpisode.Eta : 0);
      }
    }

    private bool OnBackAction(InputAction type, ApplicationComponents.InputManager.InputState state, bool handled)
    {
      // The action counts as handled only when an installation is running and the cancel request
      // is accepted.
      if (_loader.IsInstalling && _loader.CancelLoadChapterAsync())
      {
        return true;
      }
      return false;
    }
  }
}

/*
 * Base class for minigames: it keeps the MinigameManager passed to the constructor, reaches the
 * application and sends events through it, and offers empty virtual lifecycle hooks for subclasses
 * to override.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.SceneChange;

namespace GalsaNia.UnityPlugins.Game.Minigames {
  public abstract class AbstractMinigame {

    private MinigameManager _manager;
    protected MinigameManager Manager {
      get { return _manager; }
    }

    protected AbstractGameApplication Application {
      // Reads through the manager on every access, so a null manager given to the constructor
      // fails here, not at construction.
      get { return _manager.Application; }
    }

    public AbstractMinigame(MinigameManager manager) {
      _manager = manager;
    }

    protected void SendEvent(string eventName) {
      _manager.SendEvent(eventName);
    }
    
    public virtual void StartMinigame() { }
    public virtual void StopMinigame() { }
    public virtual void Update() { } 
    public virtual void Pause() { } 
    public virtual void Resume() { }
    public virtual void OnSceneChanged(SceneChangeRequest request) { }
    
  }
}

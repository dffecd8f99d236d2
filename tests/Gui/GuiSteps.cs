using System.Linq;
using GalsaNia.Tests.Support;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.GUI;
using UnityEngine;

namespace GalsaNia.Tests.Gui
{
    /// <summary>
    /// Moves the shared game between the main menu and a running chapter, as the player does.
    /// </summary>
    internal static class GuiSteps
    {
        public const KeyCode Accept = KeyCode.Joystick2Button2;
        public const KeyCode Back = KeyCode.Joystick2Button1;
        public const KeyCode Menu = KeyCode.Joystick2Button8;

        public static void ToMainMenu(GameRun game)
        {
            game.StepUntil(() => game.Application != null && (game.Application.ApplicationState == ApplicationState.MainMenu
                || game.Application.ApplicationState == ApplicationState.Ingame || game.Application.ApplicationState == ApplicationState.IngameMenu
                || game.Application.ApplicationState == ApplicationState.Credits));
            if (game.Application.ApplicationState != ApplicationState.MainMenu)
            {
                game.Application.StopGame(false, ApplicationState.MainMenu);
            }
            game.StepUntil(() => game.Application.ApplicationState == ApplicationState.MainMenu && !game.Application.BookView.IsBlocking()
                && game.Application.BookView.CurrentView == game.Application.BookMenuViewManager.Main);
            WaitIdle(game);
        }

        public static void ToIngame(GameRun game)
        {
            ToMainMenu(game);
            game.Application.StartChapter("episode_1", "chapter_1", null, "scene_start");
            game.StepUntil(() => game.Application.ApplicationState == ApplicationState.Ingame && game.Application.GameControl != null
                && !game.Application.SceneManager.IsLoading && !game.Application.GuiSystem.Curtain.IsDown);
            WaitIdle(game);
        }

        /// <summary>Waits while a GUI effect or a book animation runs: input is swallowed then.</summary>
        public static void WaitIdle(GameRun game)
        {
            game.StepUntil(() => !game.Application.BookView.IsBlocking() && !game.Application.GuiSystem.IsBlocking());
        }

        /// <summary>Moves the book's selection to an element, as the stick does, and presses accept.</summary>
        public static void Choose(GameRun game, Drawable element)
        {
            WaitIdle(game);
            game.Application.BookView.PickDrawable(element);
            game.Press(Accept);
        }

        /// <summary>Tilts the stick for a frame and lets it go, as the player steps the selection.</summary>
        public static void Stick(GameRun game, float x, float y)
        {
            WaitIdle(game);
            Input.SetAxis("Axis 1 1", x);
            Input.SetAxis("Axis 1 2", y);
            FrameLoop.Step();
            Input.SetAxis("Axis 1 1", 0f);
            Input.SetAxis("Axis 1 2", 0f);
            FrameLoop.Step();
        }

        /// <summary>The element the book has under its pointer (what the accept button clicks).</summary>
        public static Drawable Picked(GameRun game)
        {
            return Field<Drawable>(game.Application.BookView, "_mouseOverElement");
        }

        /// <summary>A view's own field (its buttons are kept in protected or private fields).</summary>
        public static T Field<T>(object owner, string name)
        {
            for (System.Type t = owner.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
                if (f != null)
                {
                    return (T)f.GetValue(owner);
                }
            }
            throw new System.MissingFieldException(owner.GetType().Name, name);
        }
    }
}

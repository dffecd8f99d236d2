using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Tests.Support;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.View.InGame;
using UnityEngine;
using Xunit;

namespace GalsaNia.Tests.Gui
{
    [Collection("Game")]
    public class HudViewsTests
    {
        private readonly GameRun _game;

        public HudViewsTests(GameRun game)
        {
            _game = game;
            _game.UntilMainMenu();
        }

        private AbstractGameApplication App
        {
            get { return _game.Application; }
        }

        private InGameViewManager Views
        {
            get { return App.InGameViewManager; }
        }

        /// <summary>Into scene_start until the controller picking has made the door the mouse-over item.</summary>
        private void StartAtTheDoor()
        {
            GuiSteps.ToIngame(_game);
            _game.StepUntil(() => App.GameContext.MouseOverItem != null);
            FrameLoop.Step();
        }

        /// <summary>Whether the element's mesh was drawn in the last frame.</summary>
        private static bool Drawn(object element)
        {
            Mesh mesh = element is Label ? GuiSteps.Field<GlyphMesh>(element, "_glyphMesh").Mesh : GuiSteps.Field<Mesh>(element, "_quadMesh");
            return Graphics.DrawCalls.Any(c => c.Mesh == mesh);
        }

        private ControllerFocusItem FocusItem(string id)
        {
            foreach (DictionaryEntry entry in GuiSteps.Field<IDictionary>(App.ControllerPickingView, "_items"))
            {
                if (((GalsaNia.UnityPlugins.Game.SceneObjects.LogicSceneObjectBase)entry.Key).Asset.Id == id)
                {
                    return (ControllerFocusItem)entry.Value;
                }
            }
            return null;
        }

        private string[] PickingItems()
        {
            return App.ControllerPickingView.Items.Select(i => i.Asset.Id).OrderBy(id => id).ToArray();
        }

        /// <summary>MouseOverTextView: the item the controller picking points at is named on screen.</summary>
        [Fact]
        public void TheMouseOverTextNamesThePickedDoor()
        {
            StartAtTheDoor();
            var label = GuiSteps.Field<Label>(Views.MouseOverTextView, "_mouseOverTextLabel");
            Assert.Equal("A door.", label.Text);
            Assert.True(Drawn(label));
            _game.StopToMainMenu();
        }

        /// <summary>ControllerPickingView: the focused item in range is marked with its interaction icon and the accept button's icon.</summary>
        [Fact]
        public void ThePickedDoorGetsAMarkerWithItsInteractionIconAndTheAcceptButton()
        {
            StartAtTheDoor();
            // The window stands beyond the picking range: only the door is a candidate.
            Assert.Equal(new[] { "item_door" }, PickingItems());
            var door = FocusItem("item_door");
            Assert.True(door.IsFocused);
            var marker = GuiSteps.Field<GuiSprite>(door, "_mainPickingSprite");
            var accept = GuiSteps.Field<GuiSprite>(door, "_mainActionSprite");
            Assert.Equal("Use", marker.TextureAtlas.name);
            Assert.Equal("mainaction", accept.TextureAtlas.name);
            Assert.True(Drawn(marker) && Drawn(accept));
            _game.StopToMainMenu();
        }

        /// <summary>HotspotView: the hotspot button marks every item of the scene for the controller picking, and toggles them off.</summary>
        [Fact]
        public void TheHotspotButtonShowsEveryItemOfTheSceneAndTheStickFocusesAnother()
        {
            StartAtTheDoor();
            _game.Press(KeyCode.Joystick2Button4);
            Assert.True(Views.HotspotView.IsActive);
            _game.StepUntil(() => PickingItems().Length == 2 && !FocusItem("item_window").IsShowing);
            Assert.Equal(new[] { "item_door", "item_window" }, Views.HotspotView.Hotspots.Select(i => i.Asset.Id).OrderBy(id => id).ToArray());
            FrameLoop.Step();
            Assert.True(Drawn(GuiSteps.Field<GuiSprite>(FocusItem("item_window"), "_mainPickingSprite")));

            // The right stick to the right moves the focus from the door to the window.
            Input.SetAxis("Axis 1 3", -1f);
            FrameLoop.Step();
            Input.SetAxis("Axis 1 3", 0f);
            FrameLoop.Step();
            Assert.Equal("item_window", App.GameContext.MouseOverItem.Id);

            // A second press hides the hotspots; the window out of range goes with them.
            _game.Press(KeyCode.Joystick2Button4);
            Assert.False(Views.HotspotView.IsActive);
            _game.StepUntil(() => PickingItems().Length == 1);
            Assert.Equal("item_door", App.GameContext.MouseOverItem.Id);
            _game.StopToMainMenu();
        }

        /// <summary>EdgeMenuView: in the game the menu and inventory buttons show with their gamepad hints, hidden while a dialog runs.</summary>
        [Fact]
        public void TheEdgeMenuShowsItsButtonsWithTheirGamepadHintsAndHidesDuringADialog()
        {
            StartAtTheDoor();
            var view = Views.EdgeMenuView;
            var menu = GuiSteps.Field<Button>(view, "_menu");
            var inventory = GuiSteps.Field<Button>(view, "_inventory");
            var menuHint = GuiSteps.Field<GuiSprite>(view, "_menuAction");
            var inventoryHint = GuiSteps.Field<GuiSprite>(view, "_inventoryAction");
            Assert.True(Drawn(menu) && Drawn(inventory) && Drawn(menuHint) && Drawn(inventoryHint));
            // On this edition's controller the buttons are hints only: the gamepad buttons act.
            Assert.Same(menu, menuHint.Parent);
            Assert.Equal("escapeaction", menuHint.TextureAtlas.name);
            Assert.Equal("invetoryaction", inventoryHint.TextureAtlas.name);
            Assert.False(menu.Pickable || inventory.Pickable);

            var texts = PoolManager.Instance.GetPool<TextPool>();
            App.GameContext.DialogSystem.Start(PoolManager.Instance.GetAssetById("topic_hello").GetLogic(), new[] { texts.GetTypedAssetById("txt_ask") });
            _game.StepUntil(() => !menu.Visible && !inventory.Visible);
            App.GameContext.DialogSystem.Stop();
            _game.StepUntil(() => menu.Visible && inventory.Visible);
            _game.StopToMainMenu();
        }

        /// <summary>RetroTextView: a sequence's retro-speech action types its spoken line, appending where asked.</summary>
        [Fact]
        public void ARetroSpeechActionTypesItsSpokenLineIntoTheRetroText()
        {
            GuiSteps.ToIngame(_game);
            App.GameContext.SequencePlayer.PlaySequence(_game.Sequence("<sequence id='seq_retro'>" +
                "<action type='RetroSpeech' text='spk_hello' sync='a'/>" +
                "<action type='RetroSpeech' text='spk_hello' append='true' sync='b'/>" +
                "</sequence>"));
            // Each action ends once its line is typed; the second one appends to the same line.
            _game.StepUntil(() => !App.GameContext.SequencePlayer.IsActive, 10);
            var label = Assert.Single(GuiSteps.Field<Queue<Label>>(Views.RetroTextView, "_labels"));
            Assert.Equal("Hello. Hello.", label.Text);
            FrameLoop.Step();
            Assert.True(Drawn(label));
            _game.StopToMainMenu();
        }
    }
}

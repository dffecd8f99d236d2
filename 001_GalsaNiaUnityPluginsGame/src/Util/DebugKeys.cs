/*
 * Polls debug shortcuts from the keyboard and joystick and writes screenshots and diagnostic
 * snapshots under the user path. Update is meant to run every frame and OnGUI from the GUI pass.
 * At the default debug level only the Ctrl+Alt+S snapshot chord works. Higher levels add
 * screenshots, quick save and load, a minigame, a test notification and a return to the start
 * state. The Development level also adds speed, frame rate, pause and refresh keys. The snapshot
 * coroutine and OnGUI share _inputPending and _pendingContent to prompt for a typed summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using UnityEngine;
using GalsaNia.Game.Core.Assets;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Notification;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using GalsaNia.UnityPlugins.Game.DebugView;

namespace GalsaNia.UnityPlugins.Game.Util
{
    public static class DebugKeys
    {
        /// <summary>
        /// Set by the snapshot coroutine and cleared by OnGUI when Return is pressed. While it is
        /// true, the coroutine yields one frame at a time.
        /// </summary>
        static bool _inputPending = false;

        /// <summary>
        /// Holds the text typed into the prompt. It is reset to empty each time a prompt starts and
        /// becomes the snapshot's summary.
        /// </summary>
        private static string _pendingContent;

        public static void Update(AbstractGameApplication application)
        {
            // Returning early here means no other shortcut is checked at the default level.
            if (application.GetDebugLevel() == default(DebugLevel))
            {
                if (Input.GetKeyDown(KeyCode.S) && Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.LeftAlt))
                {
                    CreateSnapshot(application);
                }

                return;
            }

            // The argument is Unity's supersize factor, so F2 saves the screenshot at twice the
            // screen resolution and F4 at four times.
            if (Input.GetKeyDown(KeyCode.F1))
            {
                CaptureScreenshot(1);
            }
            if (Input.GetKeyDown(KeyCode.F2))
            {
                CaptureScreenshot(2);
            }
            if (Input.GetKeyDown(KeyCode.F3))
            {
                CaptureScreenshot(3);
            }
            if (Input.GetKeyDown(KeyCode.F4))
            {
                CaptureScreenshot(4);
            }

            // F5 acts on release and joystick button 8 on press. Both save under the fixed name
            // "QUICKSAVE".
            if (Input.GetKeyUp(KeyCode.F5) || Input.GetKeyDown(KeyCode.JoystickButton8))
            {
                application.SavegameManager.Save("QUICKSAVE", null);
            }

            // Saves are ordered newest first, so F7 loads the most recent savegame.
            if (Input.GetKeyUp(KeyCode.F7))
            {
                var saves = application.SavegameManager.GetSavegames()
                    .OrderByDescending(item => item.CreationDateTime)
                    .ToArray();

                // With no savegames, F7 does nothing.
                if (saves.Length > 0)
                {
                    application.SavegameManager.Load(saves[0], null);
                }
            }

            if (Input.GetKeyUp(KeyCode.F6))
            {
                application.Minigames.StartMinigame("minigames_poker");
            }

            if (Input.GetKeyUp(KeyCode.F8))
            {
                application.Notifications.AddNotification(NotificationFactory.CreateInfo(
                    "INFO",
                    NotificationFactory.BaseNotificatonData.Priority.Info));
            }

            if (Input.GetKeyUp(KeyCode.F9))
            {
                // From a running game or the in-game menu, the game is stopped before returning to
                // Start. From any other state, the state is set directly.
                if (application.ApplicationState == ApplicationState.Ingame ||
                    application.ApplicationState == ApplicationState.IngameMenu)
                {
                    application.StopGame(true, ApplicationState.Start);
                }
                else
                {
                    application.SetApplicationState(ApplicationState.Start);
                }
            }

			if (Input.GetKeyUp(KeyCode.F11))
			{
			    CreateSnapshot(application);
			}

            // All remaining shortcuts work only at the Development level.
            if (application.GetDebugLevel() == DebugLevel.Development )
            {
                if (Input.GetKeyUp(KeyCode.F10))
                {
                    application.SceneManager.RefreshSceneObjects();
                }

                if (Input.GetKeyUp(KeyCode.Pause))
                {
                    if (application.Paused)
                    {
                        application.UnPause(PauseOperations.Pause);
                    }
                    else
                    {
                        application.Pause(PauseOperations.Pause);
                    }
                }

                // With either Ctrl key held, keypad 1 to 3 set the target frame rate. Without
                // Ctrl, keypad 1 to 9 set the game speed instead.
                if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                {
                    if (Input.GetKeyUp(KeyCode.Keypad1))
                    {
                        Application.targetFrameRate = 60;
                    }

                    if (Input.GetKeyUp(KeyCode.Keypad2))
                    {
                        Application.targetFrameRate = 20;
                    }
                    
                    if (Input.GetKeyUp(KeyCode.Keypad3))
                    {
                        Debug.Log("TARGET FRAMERATE SET TO: 5");
                        Application.targetFrameRate = 5;
                        // Unity ignores targetFrameRate while vSync is on, so vSync is turned off
                        // for the 5 fps setting to take effect.
                        QualitySettings.vSyncCount = 0;
                    }
                }
                else
                {
                    if (Input.GetKeyUp(KeyCode.Keypad1))
                    {
                        application.GameSpeed = 1f;
                    }

                    if (Input.GetKeyUp(KeyCode.Keypad2))
                    {
                        application.GameSpeed = 0.5f;
                    }

                    if (Input.GetKeyUp(KeyCode.Keypad3))
                    {
                        application.GameSpeed = 0.2f;
                    }

                    if (Input.GetKeyUp(KeyCode.Keypad4))
                    {
                        application.GameSpeed = 2.0f;
                    }

                    if (Input.GetKeyUp(KeyCode.Keypad5))
                    {
                        application.GameSpeed = 4.0f;
                    }

                    if (Input.GetKeyUp(KeyCode.Keypad6))
                    {
                        application.GameSpeed = 8.0f;
                    }

                    if (Input.GetKeyUp(KeyCode.Keypad7))
                    {
                        application.GameSpeed = 16.0f;
                    }

                    if (Input.GetKeyUp(KeyCode.Keypad8))
                    {
                        application.GameSpeed = 32.0f;
                    }

                    if (Input.GetKeyUp(KeyCode.Keypad9))
                    {
                        application.GameSpeed = 64.0f;
                    }
                }

                if (Input.GetKeyUp(KeyCode.JoystickButton6))
                {
                    // Toggles between 8x and normal speed. Any speed other than exactly 8 switches
                    // to 8x.
                    application.GameSpeed = application.GameSpeed == 8.0f ? 1.0f : 8.0f;
                }

                // At 4x or faster (keypad 5 to 9, or the joystick toggle), any active sequence is
                // skipped on every frame. A threshold of 3.9 includes 4.0 and leaves 2x below it.
                if (application.GameSpeed > 3.9f)
                {
                    if (application.GameContext != null && application.GameContext.SequencePlayer.IsActive)
                    {
                        application.GameContext.SequencePlayer.Skip();
                    }
                }
            }
        }

        public static string GetDateTime()
        {
            // The format has no colons, so it is valid in file and folder names. It has one-second
            // resolution, so two captures in the same second get the same name.
            return System.DateTime.Now.ToString("yyyy-MM-dd HHmmss");
        }

        static void CaptureScreenshot(int superSize)
        {
            string userPath = PathUtil.GetUserPath();
            string screenshotPath = PathUtil.CombinePath(new[]
            {
                userPath,
                "screenshots"
            });
            if (!Directory.Exists(screenshotPath))
            {
                Directory.CreateDirectory(screenshotPath);
            }

            // The screenshots folder is created on first use, and each file is named by the
            // current time.
            Application.CaptureScreenshot(Path.Combine(screenshotPath, GetDateTime() + ".png"), superSize);
        }

        static void CreateSnapshot(AbstractGameApplication application)
        {
            // Runs the snapshot as a coroutine through the application so it can wait across
            // frames for the capture and the prompt.
            application.RunAsync(CreateSnapshotAsync(application));
        }

        static System.Collections.IEnumerator CreateSnapshotAsync(AbstractGameApplication application)
        {
            // Each snapshot gets its own timestamped folder under "snapshots".
            var snapshotPath = PathUtil.CombinePath(new []
            {
                PathUtil.GetUserPath(),
                "snapshots", GetDateTime()
            });
            if (!Directory.Exists(snapshotPath))
            {
                Directory.CreateDirectory(snapshotPath);
            }

			// The autosave is copied only when its item was created less than ten minutes ago and
			// the file still exists.
			if (application.SavegameManager.AutosaveItem != null 
			    && DateTime.Now - application.SavegameManager.AutosaveItem.CreationDateTime < new TimeSpan(0, 10, 0))
			{
				string autosavePath = PathUtil.CombinePath (new [] {
					PathUtil.GetSavegameFolder(),
					"autosave.ksg"});
				if (File.Exists (autosavePath))
				{
					File.Copy (autosavePath, Path.Combine (snapshotPath, GetDateTime () + ".ksg"));
				}
			}

            // Unity's player log next to the data folder is copied if it is present.
            string logpath = PathUtil.CombinePath(new[]
            {
                Application.dataPath,
				"output_log.txt"
            });
            if (File.Exists(logpath))
            {
                File.Copy(logpath, PathUtil.CombinePath(new[]
                {
                    snapshotPath,
					"output_log.txt"
                }));
            }

            // A sequence log is written only while a sequence is playing, with one info block for
            // each playing sequence.
            if (application.GameContext != null && application.GameContext.SequencePlayer.IsActive)
            {
                StreamWriter sw = File.CreateText(PathUtil.CombinePath(new[]
                {
                    snapshotPath,
                    "sequence.log"
                }));

                foreach (var actionSequence in application.GameContext.SequencePlayer.PlayingSequences)
                {
                    sw.Write (SequenceDebugMode.GetSequenceInfoString(actionSequence));
                }
                sw.Close();
            }

            // version.log lists the game version, the executing assembly's version, and then one
            // line per episode with its id and version.
            StreamWriter versionWriter = File.CreateText(PathUtil.CombinePath(new[]
            {
                snapshotPath,
                "version.log"
            }));
            versionWriter.WriteLine("GAME:\t" + application.GetGameVersion());
            versionWriter.WriteLine("PLAYER:\t" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
            foreach(var ep in application.ChapterLoader.Episodes)
            {
                versionWriter.WriteLine(ep.Id + ":\t" + ep.Version);
            }

            versionWriter.Close();

            // Unity writes a screenshot at the end of the frame. Yielding once lets the capture
            // happen before the game is paused and the prompt is drawn over it.
            Application.CaptureScreenshot(PathUtil.CombinePath(new[]
            {
                snapshotPath,
                "screenshot.png"
            }));
            yield return null;

            if (application.GetDebugLevel() == DebugLevel.Development)
            {
                // Setting the flag makes OnGUI show the text field starting with the next GUI
                // pass.
                _inputPending = true;
                application.Pause(PauseOperations.Pause);
                _pendingContent = "";
                    
                // The loop resumes once per frame until OnGUI sees Return. The game stays paused
                // until then.
                while (DebugKeys._inputPending)
                {
                    yield return null;
                }

                application.UnPause(PauseOperations.Pause);

                // Builds snapshot.xml with a root <snapshot> element holding summary, chapter and
                // scene elements. InnerText escapes any XML characters the user types.
                var nodes = new XmlDocument();
                var snapshotNode = nodes.CreateElement("snapshot");
                nodes.AppendChild(snapshotNode);
                CreateTextNode("summary", _pendingContent, snapshotNode);
                CreateTextNode("chapter", application.GetCurrentChapterName(), snapshotNode);
                CreateTextNode("scene", Application.loadedLevelName, snapshotNode);
                nodes.Save(PathUtil.CombinePath(new[]
                {
                    snapshotPath,
                    "snapshot.xml"
                }));
            }

            // The confirmation only appears when a debug view exists. The snapshot files are
            // written either way.
            if (application.DebugView != null)
            {
                application.DebugView.ShowMessage("Created Snapshot at '" + snapshotPath + "'", 3);
            }

        }

        public static void OnGUI(AbstractGameApplication application)
        {
            if (_inputPending)
            {
                UnityEngine.GUI.SetNextControlName("content");
                // The field is 700 px wide and 20 px tall, and its left edge sits 300 px left of
                // centre. On a 1920×1080 screen it spans x 660–1360 and y 530–550.
                _pendingContent = UnityEngine.GUI.TextField(
                    new Rect(Screen.width / 2f - 300, Screen.height / 2f - 10, 700, 20), 
                    _pendingContent);

                // Focusing on every GUI pass sends keystrokes into the field without the user
                // clicking it first.
                UnityEngine.GUI.FocusControl("content");

                // Return only ends the prompt. The coroutine notices on its next frame, unpauses
                // and writes the XML.
                if (Event.current.keyCode == KeyCode.Return)
                {
                    _inputPending = false;
                }
            }
        }
        
        /// <summary>
        /// Creates the element through the parent's owner document, because an element made by
        /// another document could not be appended here.
        /// </summary>
        static void CreateTextNode(string name, string content, XmlElement parent)
        {
            XmlElement node = parent.OwnerDocument.CreateElement(name);
            parent.AppendChild(node);
            node.InnerText = content;
        }
        
        /// <summary>
        /// Writes the current scene id, then one section per SceneCharacter, each headed by its
        /// identifier and followed by its transform hierarchy.
        /// </summary>
        static void LogCharacterSkellies(StreamWriter writer, AbstractGameApplication application)
        {
            Scene scene = application.GameContext.CurrentScene;
            writer.WriteLine("Current Scene is " + scene.Id);
            var characters = application.SceneManager.GetAllObjects().OfType<SceneCharacter>();

            foreach (var character in characters)
            {
                writer.WriteLine("*****" + character.Identifier + " *****");
                LogBoneRecursive(character.GameObject.transform, writer);
            }
        }

        /// <summary>
        /// Writes one line per descendant with its local position, local rotation as Euler angles
        /// and local scale. Below that line come the rows of its local-to-world matrix, indented to
        /// the width of the line prefix so they align under the values.
        /// </summary>
        static void LogBoneRecursive(Transform transform, StreamWriter writer, string prefix = "")
        {
            foreach (Transform child in transform)
            {
                string linePrefix = prefix + child.name + " ->";


                writer.WriteLine(linePrefix + 
                    " [P]" + child.localPosition + 
                    " [R]" + child.localRotation.eulerAngles + 
                    " [S]" + child.localScale);

                string matrix = child.localToWorldMatrix.ToString();
                var lines = matrix.Split(new [] { "\n" }, StringSplitOptions.None);
                string padding = "".PadLeft(linePrefix.Length);
                foreach(var line in lines)
                {
                    writer.WriteLine(padding + line);
                }

                prefix += "  ";
                LogBoneRecursive(child, writer, prefix);
            }
        }
    }
}

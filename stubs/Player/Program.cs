// The host's part of the engine (a stand-in): loads the start scene, whose GameObject carries
// Starter, and runs the frame loop of the engine stand-in, printing the log.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using GalsaNia.UnityPlugins.Game;
using UnityEngine;

namespace Player
{
    public static class Program
    {
        private const string Usage =
            "Player [--data DIR] [--streaming DIR] [--user DIR] [--level NAME] [--chapter ID] [--mode STATE] [--no-logic] [--frames N]\n" +
            "       [--input \"FRAME:EVENT;...\"]\n" +
            "EVENT: key:KEYCODE (pressed for one frame), down:KEYCODE, up:KEYCODE,\n" +
            "       move:X,Y, click:X,Y (left button at the point for one frame), axis:NAME,VALUE (held until set again), quit";

        public static int Main(string[] args)
        {
            string data = "stubs/data";
            string streaming = null;
            string user = null;
            string level = null;
            string chapter = "";
            string mode = null;
            bool loadLogic = true;
            int frames = 600;
            string input = "";
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--data": data = args[++i]; break;
                    case "--streaming": streaming = args[++i]; break;
                    case "--user": user = args[++i]; break;
                    case "--level": level = args[++i]; break;
                    case "--chapter": chapter = args[++i]; break;
                    case "--mode": mode = args[++i]; break;
                    case "--no-logic": loadLogic = false; break;
                    case "--frames": frames = int.Parse(args[++i], CultureInfo.InvariantCulture); break;
                    case "--input": input = args[++i]; break;
                    default:
                        Console.Error.WriteLine(Usage);
                        return 2;
                }
            }

            // The data folder is both the build's data (Resources) and its StreamingAssets (lang, episodes).
            FrameLoop.SetPaths(Path.GetFullPath(data), user == null ? null : Path.GetFullPath(user), Path.GetFullPath(streaming ?? data));
            Dictionary<int, List<string>> events = ParseInput(input);
            // The level opened in the engine, as the editor opens a scene: the start scene's Starter
            // starts its chapter there.
            if (level != null)
            {
                FrameLoop.OpenLevel(level);
            }

            // The start scene: one GameObject with Starter, its fields set as the scene holds them.
            GameObject scene = new GameObject("Starter");
            scene.SetActive(false);
            Starter starter = scene.AddComponent<Starter>();
            starter.chapter = chapter;
            starter.loadLogic = loadLogic;
            if (mode != null)
            {
                starter.startMode = (ApplicationState)Enum.Parse(typeof(ApplicationState), mode, true);
            }
            scene.SetActive(true);

            List<KeyCode> release = new List<KeyCode>();
            bool releaseMouse = false;
            // Frames are paced in real time, as the engine's player does: the game also waits on
            // the clock.
            Stopwatch clock = Stopwatch.StartNew();
            for (int frame = 0; frame < frames && !FrameLoop.QuitRequested; frame++)
            {
                int due = (int)(frame * FrameLoop.DeltaTime * 1000) - (int)clock.ElapsedMilliseconds;
                if (due > 0)
                {
                    Thread.Sleep(due);
                }
                foreach (KeyCode key in release)
                {
                    Input.SetKey(key, false);
                }
                release.Clear();
                if (releaseMouse)
                {
                    Input.SetMouseButton(0, false);
                    releaseMouse = false;
                }
                List<string> scripted;
                if (events.TryGetValue(frame, out scripted))
                {
                    foreach (string e in scripted)
                    {
                        Apply(e, release, ref releaseMouse);
                    }
                }
                FrameLoop.Step();
            }
            Console.WriteLine("Player: stopped after " + Time.frameCount + " frames" + (FrameLoop.QuitRequested ? " (Application.Quit)" : ""));
            return 0;
        }

        private static Dictionary<int, List<string>> ParseInput(string input)
        {
            Dictionary<int, List<string>> events = new Dictionary<int, List<string>>();
            foreach (string part in input.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = part.IndexOf(':');
                int frame = int.Parse(part.Substring(0, colon).Trim(), CultureInfo.InvariantCulture);
                if (!events.ContainsKey(frame))
                {
                    events.Add(frame, new List<string>());
                }
                events[frame].Add(part.Substring(colon + 1).Trim());
            }
            return events;
        }

        private static void Apply(string e, List<KeyCode> release, ref bool releaseMouse)
        {
            string[] parts = e.Split(new[] { ':' }, 2);
            string arg = parts.Length > 1 ? parts[1] : "";
            switch (parts[0])
            {
                case "key":
                    Input.SetKey(ParseKey(arg), true);
                    release.Add(ParseKey(arg));
                    break;
                case "down":
                    Input.SetKey(ParseKey(arg), true);
                    break;
                case "up":
                    Input.SetKey(ParseKey(arg), false);
                    break;
                case "move":
                    Input.SetMousePosition(ParsePoint(arg));
                    break;
                case "click":
                    Input.SetMousePosition(ParsePoint(arg));
                    Input.SetMouseButton(0, true);
                    releaseMouse = true;
                    break;
                case "axis":
                    string[] axis = arg.Split(',');
                    Input.SetAxis(axis[0], float.Parse(axis[1], CultureInfo.InvariantCulture));
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    throw new ArgumentException("unknown input event: " + e);
            }
        }

        private static KeyCode ParseKey(string name)
        {
            return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
        }

        private static Vector3 ParsePoint(string xy)
        {
            string[] p = xy.Split(',');
            return new Vector3(float.Parse(p[0], CultureInfo.InvariantCulture), float.Parse(p[1], CultureInfo.InvariantCulture), 0);
        }
    }
}

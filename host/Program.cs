using System;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// Loads the scene as the engine would (the launcher object with GameEnviroment, the ad
    /// plugin's binding and the launcher), then runs frames and reads commands, one a line, until quit or the end of input.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            LoadScene();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit")
                {
                    break;
                }
                string output = Execute(line);
                if (output.Length > 0)
                {
                    Console.WriteLine(output);
                }
            }
            Player.Quit();
            return 0;
        }

        public static GameObject LoadScene()
        {
            GameObject launcher = new GameObject("AppLauncher");
            launcher.AddComponent<GameEnviroment>();
            launcher.AddComponent<GPPluginNewBinding>();
            launcher.AddComponent<BirzzleAppLauncher>();
            Player.Frame();
            return launcher;
        }

        /// <summary>
        /// Runs one command; input commands run a frame after the input is delivered.
        /// </summary>
        public static string Execute(string line)
        {
            string[] parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts[0].StartsWith("#"))
            {
                return "";
            }
            string command = parts[0];
            string path = parts.Length > 1 ? parts[1] : "";
            string rest = parts.Length > 2 ? parts[2] : "";
            bool delivered;
            switch (command)
            {
                case "frames":
                    Player.Frames(int.Parse(path));
                    return "";
                case "screen":
                    return "== screen ==\n" + Player.DescribeScreen();
                case "pause":
                case "resume":
                    Player.Pause(command == "pause");
                    return "";
                case "click":
                    delivered = Player.Click(path);
                    break;
                case "tap":
                    delivered = Player.Tap(path);
                    break;
                case "swipe":
                    delivered = Player.Swipe(path, rest);
                    break;
                case "type":
                    delivered = Player.Type(path, rest);
                    break;
                default:
                    return "unknown command: " + command;
            }
            Player.Frame();
            return delivered ? "" : "nothing active at " + path;
        }
    }
}

// Plays the host's part: sets up the stand-in game, loads the plugin as BepInEx does and runs
// the game's events read from standard input, one a line. See README.md.
using System;
using System.Linq;
using UnityEngine;
using ValheimMapSyncBepinex;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The local player's ID comes from the first argument, or is 1 when none is given.
            long playerID = args.Length > 0 ? long.Parse(args[0]) : 1;

            global::Console.instance = new global::Console();
            Chat.instance = new Chat();
            // What the plugin sends is printed as "whisper <id> <text>", the same form the loop
            // reads. So one run's output lines can be fed to another run started with a different
            // ID.
            Chat.instance.m_sent = (type, text) => System.Console.WriteLine($"whisper {playerID} {text}");
            Player.m_localPlayer = new Player(playerID);
            Minimap minimap = new Minimap();

            // Awake installs the plugin's patches, so the Update, InputText and OnNewChatMessage
            // calls below reach the plugin.
            new MapSyncPlugin().Awake();

            //The game's first frame, before any event.
            Frame(minimap, 0, KeyCode.None);

            string line;
            while ((line = System.Console.ReadLine()) != null)
            {
                string[] words = line.Split(' ');
                // Each line is split on single spaces and its first word picks the event. A line
                // with any other first word is skipped.
                switch (words[0])
                {
                    case "explore":
                        int left = int.Parse(words[1]), bottom = int.Parse(words[2]);
                        // For example, "explore 10 2 3 1" marks cells 4106 to 4108, since cell (x,
                        // y) is index y × 2048 + x.
                        int right = left + int.Parse(words[3]), top = bottom + int.Parse(words[4]);
                        for (int y = bottom; y < top; y++)
                        {
                            for (int x = left; x < right; x++)
                            {
                                minimap.m_explored[y * 2048 + x] = true;
                            }
                        }
                        break;
                    case "wait":
                        Frame(minimap, float.Parse(words[1]), KeyCode.None);
                        break;
                    case "press":
                        // Key names match regardless of case, so "press f10" gives F10.
                        Frame(minimap, 0, Enum.Parse<KeyCode>(words[1], true));
                        break;
                    case "console":
                        // The words after "console" become the typed line, which InputText then
                        // submits.
                        global::Console.instance.m_input.text = string.Join(" ", words.Skip(1));
                        global::Console.instance.InputText();
                        break;
                    case "whisper":
                        // The first word after "whisper" is the sender's ID and the rest is the
                        // message.
                        Chat.instance.OnNewChatMessage(new GameObject(), long.Parse(words[1]), new Vector3(), Talker.Type.Whisper, "", string.Join(" ", words.Skip(2)));
                        break;
                }
            }

            int cleared = 0;
            for (int i = 0; i < minimap.m_explored.Length; i++)
            {
                // Every fog pixel starts at alpha 1, so a zero means the fog over that cell was
                // cleared during the run.
                if (minimap.m_fogTexture.GetPixel(i % 2048, i / 2048).a == 0)
                {
                    cleared++;
                }
            }
            System.Console.WriteLine($"explored {minimap.m_explored.Count(x => x)}, fog cleared {cleared}");
        }

        /// <summary>
        /// Runs one frame of the given length, in which the given key goes down.
        /// </summary>
        private static void Frame(Minimap minimap, float seconds, KeyCode key)
        {
            Time.deltaTime = seconds;
            Input.keyDown = key;
            minimap.Update();
            // Resetting the key makes it count as down for this one frame only, and GetKeyDown
            // never reports None.
            Input.keyDown = KeyCode.None;
        }
    }
}

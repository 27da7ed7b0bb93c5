using Config;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using ValheimMapSyncBepinex;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Joins the plugin as the game does: the stand-in game set up, the plugin patched by Awake,
    /// frames run through Minimap.Update. The plugin keeps its state in statics, so all tests stay in
    /// this one class, and each brings the state it needs.
    /// </summary>
    public class MapSyncPluginTests
    {
        /// <summary>
        /// Collects each text the plugin sends through chat. It is static because the chat callback
        /// is wired once, in the static constructor.
        /// </summary>
        private static readonly List<string> Sent = new List<string>();

        private readonly Minimap minimap = new Minimap();

        private readonly StringWriter output = new StringWriter();

        static MapSyncPluginTests()
        {
            global::Console.instance = new global::Console();
            Chat.instance = new Chat();
            Chat.instance.m_sent = (type, text) => Sent.Add(text);
            Player.m_localPlayer = new Player(1);
            new MapSyncPlugin().Awake();
        }

        public MapSyncPluginTests()
        {
            // The plugin's statics are set by name through Harmony's Traverse: fresh settings, the
            // mod on, and no data waiting to be merged.
            Traverse plugin = Traverse.Create(typeof(MapSyncPlugin));
            plugin.Field("Configuration").SetValue(new Configuration());
            plugin.Field("ModEnabled").SetValue(true);
            plugin.Field("DataReadyForMerge").SetValue(false);
            MapSyncPlugin.Clear();
            // The cooldown test shows that 10 seconds between sync presses allows a new send, so a
            // send in an earlier test can't hold back this test's first press.
            Frame(minimap, 10, KeyCode.None);
            // Sends are cleared only after that frame, and the console is captured only from here,
            // so each test sees only its own sends and output.
            Sent.Clear();
            System.Console.SetOut(output);
        }

        private static void Frame(Minimap map, float seconds, KeyCode key)
        {
            Time.deltaTime = seconds;
            Input.keyDown = key;
            map.Update();
            Input.keyDown = KeyCode.None;
        }

        private static void Whisper(long senderID, string text)
        {
            Chat.instance.OnNewChatMessage(new GameObject(), senderID, new Vector3(), Talker.Type.Whisper, "friend", text);
        }

        [Fact]
        public void Settings_AreWrittenWithDefaults_AndReadBack()
        {
            string path = Path.Combine(Path.GetDirectoryName(typeof(ConfigurationLoader).Assembly.Location), "MapSyncMod.config");
            File.Delete(path);
            try
            {
                Configuration defaults = ConfigurationLoader.LoadConfiguration();
                string[] lines = File.ReadAllLines(path).Where(l => l.Length > 0).ToArray();
                // A new file holds seven comment lines followed by the four settings at their
                // defaults.
                Assert.Equal(7, lines.Count(l => l.StartsWith("#")));
                Assert.Equal(new[] { "MapSynchronizationKey=F10", "PrintResolutionKey=F11", "ToggleModOnOffKey=F9", "EnabledOnStartup=True" }, lines.Skip(7));
                Assert.Equal(KeyCode.F10, defaults.GetMapSyncKey());
                Assert.True(defaults.GetEnabledOnStartup());

                // The commented-out line is ignored, so the toggle key stays F9. "k" still matches
                // K, "NoKey" is no key name so F11 is kept, and the unknown setting doesn't stop
                // loading.
                File.WriteAllLines(path, new[] { "# ToggleModOnOffKey=A", "MapSynchronizationKey=k", "PrintResolutionKey=NoKey", "EnabledOnStartup=False", "Unknown=1" });
                Configuration read = ConfigurationLoader.LoadConfiguration();
                Assert.Equal(KeyCode.K, read.GetMapSyncKey());
                Assert.Equal(KeyCode.F11, read.GetPrintResolutionKey());
                Assert.Equal(KeyCode.F9, read.GetToggleModOnOffKeyValue());
                Assert.False(read.GetEnabledOnStartup());
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ToggleKey_SwitchesTheModOffAndOn()
        {
            Frame(minimap, 0, KeyCode.F9);
            Assert.Contains("Map sync mod was disabled", output.ToString());

            // While the mod is off, neither the sync key nor the status command sends or prints
            // anything.
            Frame(minimap, 1, KeyCode.F10);
            global::Console.instance.m_input.text = "mapsync status";
            global::Console.instance.InputText();
            Assert.Empty(Sent);
            Assert.DoesNotContain("SYNC MAP IS ACTIVE", output.ToString());

            Frame(minimap, 0, KeyCode.F9);
            Assert.Contains("Map sync mod was enabled", output.ToString());
        }

        [Fact]
        public void StatusCommand_PrintsTheActiveLine()
        {
            global::Console.instance.m_input.text = "mapsync status";
            global::Console.instance.InputText();
            Assert.Contains("_SYNC MAP IS ACTIVE_", output.ToString());
        }

        [Fact]
        public void ResolutionKey_PrintsTheMapSize()
        {
            Frame(minimap, 0, KeyCode.F11);
            // 4194304 is 2048 × 2048, the number of map cells.
            Assert.Contains("Resolution:4194304", output.ToString());
        }

        [Fact]
        public void SharedMap_IsMergedByAnotherPlayer_NotByItsSender()
        {
            minimap.m_explored[0] = minimap.m_explored[5000] = minimap.m_explored[4194303] = true;
            Frame(minimap, 0, KeyCode.F10);
            Assert.Equal(1001, Sent.Count);
            Assert.All(Sent, (text, i) => Assert.StartsWith($"START_{i}#", text));
            // Each packet's runs follow its first '#' as comma-separated "count x value" pairs.
            // Their counts add up to 4194304, the whole map.
            Assert.Equal(4194304, Sent.Sum(text => text.Split('#')[1].Split(',').Sum(run => int.Parse(run.Split('x')[0]))));

            Minimap mine = new Minimap();
            mine.m_explored[7] = true;
            // These packets come back under sender 1, the local player's own ID, and are not
            // merged, so only cell 7 stays explored.
            Sent.ForEach(text => Whisper(1, text));
            Frame(mine, 0, KeyCode.None);
            Assert.Equal(1, mine.m_explored.Count(x => x));

            Sent.ForEach(text => Whisper(2, text));
            Frame(mine, 0, KeyCode.None);
            // Under sender 2 the shared cells are added to the local ones, and local cell 7 is
            // kept.
            Assert.Equal(new[] { 0, 7, 5000, 4194303 }, Enumerable.Range(0, mine.m_explored.Length).Where(i => mine.m_explored[i]));
            // Cell 5000 is pixel (904, 2), since 5000 = 2 × 2048 + 904. Its fog is cleared, while
            // unexplored cell 1 keeps its alpha of 1.
            Assert.Equal(0, mine.m_fogTexture.GetPixel(5000 % 2048, 5000 / 2048).a);
            Assert.Equal(1, mine.m_fogTexture.GetPixel(1, 0).a);
        }

        [Fact]
        public void SyncKey_WaitsForItsCooldown()
        {
            Frame(minimap, 0, KeyCode.F10);
            Frame(minimap, 5, KeyCode.F10);
            // A press 5 seconds after a send sends nothing; by 10 seconds all 1001 packets go out
            // again.
            Assert.Equal(1001, Sent.Count);
            Frame(minimap, 5, KeyCode.F10);
            Assert.Equal(2002, Sent.Count);
        }

        [Fact]
        public void MalformedPacket_IsLogged_AndMergesNothing()
        {
            for (int i = 0; i <= 1000; i++)
            {
                // Packets 0 to 999 carry 4194 cells each and packet 1000 the last 304, and 1000 ×
                // 4194 + 304 = 4194304. Only packet 5 is malformed.
                Whisper(2, i == 5 ? "START_5#oops#END" : $"START_{i}#{(i == 1000 ? 304 : 4194)}x1#END");
            }
            Frame(minimap, 0, KeyCode.None);
            Assert.Contains("[Error  :MapSync Mod]", output.ToString());
            Assert.DoesNotContain("3/4", output.ToString());
            // The console log listener pads the level name to seven characters. One bad packet
            // keeps every packet from being merged.
            Assert.DoesNotContain(true, minimap.m_explored);
        }
    }
}

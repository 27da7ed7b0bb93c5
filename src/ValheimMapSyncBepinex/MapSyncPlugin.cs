using BepInEx;
using Config;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ValheimMapSyncBepinex
{
    //Harmony2 attribute for Bepinex
    [HarmonyPatch]
    //BepInEx attribute and plugin guid
    [BepInPlugin("dorberel.plugins.MapSyncPlugin", "MapSyncPlugin", "1.0.0.0")]

    public class MapSyncPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Handles the Map sync.
        /// </summary>
        #region MapSyncProcess

        //Global Configuration file
        private static Config.Configuration Configuration = null;

        //Base global cooldown time for key actions.
        private static float cooldownTimerBase = 10f;

        //Calculated global cooldown timer.
        private static float cooldownTimer = cooldownTimerBase;

        //Cooldown timer for displaying resolution info.
        private static float cooldownTimerResolutionBase = 2f;

        //Current cooldown timer for resolution info displaying.
        private static float cooldownTimerResolution = cooldownTimerResolutionBase;

        /// <summary>
        /// Cooldowns count down by frame time in Minimap.Update. A key press is ignored until its
        /// timer is at or below zero.
        /// </summary>
        private static float cooldownTimerToggleBase = 0.5f;

        private static float cooldownTimerToggle = cooldownTimerToggleBase;

        //List of received map exploration packets.
        private static List<String> ReceivedPackets = new List<String>();

        //For checking if exploration data is merged with the explored map and the texture is regenerated.
        private static bool DataReadyForMerge = false;

        //Size of single resolution exploration data.
        private static int FullDataMessageNumber = 4194304;

        /// <summary>
        /// The map is split into PacketNum equal chunks plus one remainder chunk, so a full sync is
        /// PacketNum + 1 = 1001 whispers. With 4194304 cells, each chunk holds 4194304 / 1000 =
        /// 4194 cells and the last holds 4194304 - 4194000 = 304.
        /// </summary>
        private static int PacketNum = 1000;

        //Map exploration data received from another player.
        private static bool[] ExplorationData = new bool[FullDataMessageNumber];

        #endregion MapSyncProcess

        #region Mod

        /// <summary>
        /// This starts off. InitConfig sets it from EnabledOnStartup on the first minimap update.
        /// </summary>
        private static bool ModEnabled = false;

        #endregion Mod

        //Required Awake method based on Bepinex
        public void Awake()
        {
            // PatchAll applies every [HarmonyPatch] in this assembly, which means the three Prefix
            // methods below.
            new Harmony("dorberel.plugins.MapSyncPlugin").PatchAll();
        }

        /// <summary>
        /// Handles the messaging window 
        /// </summary>
        #region Console

        [HarmonyPrefix]
        [HarmonyPatch(typeof(Console), "InputText")]
        public static bool Prefix(Console __instance)
        {
            try
            {
                if (!ModEnabled)
                {
                    return true;
                }

                string text = Console.instance.m_input.text;

                //mapsync status
                if (text.Equals("mapsync status"))
                {
                    PrintOut("\n _SYNC MAP IS ACTIVE_ \n");
                }
            }
            catch (Exception ex)
            {
                new BepInEx.Logging.ConsoleLogListener().LogEvent(new object(), new BepInEx.Logging.LogEventArgs(ex.Message, BepInEx.Logging.LogLevel.Error, new BepInEx.Logging.ManualLogSource("MapSync Mod")));
            }

            // Returning true from a Harmony prefix lets the original method run as well, so
            // console input is never swallowed.
            return true;
        }

        /// <summary>
        /// Prints out minor information on the chat window.
        /// </summary>
        /// <param name="log"></param>
        public static void PrintOut(string log)
        {
            Console console = Console.instance;
            if (console == null)
                return;

            console.Print(log);
        }

        #endregion Console

        #region Chat

        /// <summary>
        /// Handles chat/messaging window.
        /// </summary>
        /// <param name="go"></param>
        /// <param name="senderID"></param>
        /// <param name="pos"></param>
        /// <param name="type"></param>
        /// <param name="user"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        [HarmonyPrefix]
        [HarmonyPatch(typeof(global::Chat), "OnNewChatMessage")]
        public static bool Prefix(ref GameObject go, long senderID, Vector3 pos, global::Talker.Type type, ref string user, ref string text)
        {
            try
            {
                if (!ModEnabled)
                {
                    return true;
                }

                //Querying messages from current player.
                if (senderID == Player.m_localPlayer.GetPlayerID())
                {
                    // Messages from the local player are skipped, so a sender's own packets never
                    // enter its buffer.
                    return true;
                }

                //Process received messages that are informations about exploration.
                if (text.StartsWith("START_") && text.EndsWith("#END"))
                {
                    //Adding received packet
                    ReceivedPackets.Add(text) ;

                    //If every packet is received the exploration data is assembled from them and prepared for merge.
                    if (ReceivedPackets.Count == PacketNum + 1)
                    {
                        // Packets are neither grouped by sender nor checked for duplicates.
                        // Assembly starts when exactly PacketNum + 1 have arrived in total.
                        PrintOut("1/4 Merging exploration data.");
                        
                        //Merging packets back to one exploration data
                        AssembleMapData();

                        PrintOut("Data parsed, exploration content: "+ ExplorationData.Where(x => x).Count().ToString());

                        //Ready for merge with my exploration data.
                        DataReadyForMerge = true;

                        PrintOut("2/4 Data reassembly done.");
                    }
                }
                else
                {
                    //Normal chat.
                }
            }
            catch (Exception ex)
            {
                new BepInEx.Logging.ConsoleLogListener().LogEvent(new object(), new BepInEx.Logging.LogEventArgs(ex.Message, BepInEx.Logging.LogLevel.Error, new BepInEx.Logging.ManualLogSource("MapSync Mod")));
                // Any parse failure drops everything received so far, so a sync has to be sent
                // again in full.
                Clear();
            }

            // Chat still handles every message, packets included.
            return true;
        }

        /// <summary>
        /// Clears all received data that is in cache
        /// </summary>
        public static void Clear()
        {
            // A new all-false array is created, so cells from an earlier sync never carry into the
            // next merge.
            ExplorationData = new bool[FullDataMessageNumber];
            ReceivedPackets.Clear();
        }

        /// <summary>
        /// Assembles current exploration data from packets that were received by typing in chat.
        /// </summary>
        private static void AssembleMapData()
        {
            // This must match the sender's chunk size. With 4194304 / 1000 = 4194, packet k starts
            // at cell k * 4194 and packet 1000 starts at 4194000.
            int calculatedMax = FullDataMessageNumber / PacketNum;

            int _Count;
            int _Val;

            int _Key;

            string[] _Data;
            string[] _KVs;
            string[] _KV;

            for (int i = 0; i < ReceivedPackets.Count; i++)
            {
                _Data = ReceivedPackets[i].Split('#');
                // Packet text has the form START_{index}#{runs}#END, and the index is the part
                // after the first underscore. Indices 0..PacketNum are accepted, the last being
                // the remainder chunk.
                _Key = int.Parse( _Data[0].Split('_')[1] );
                if (_Key < 0 || _Key > PacketNum)
                {
                    continue;
                }
                _KVs = _Data[1].Split(',');

                //Calculate range for merge
                int calculatedIndex = _Key * calculatedMax;
                for (int j = 0; j < _KVs.Length; j++)
                {
                    // Each run has the form {count}x{value}, where value 1 means explored. For
                    // example, "2x1" sets the next two cells to true.
                    _KV = _KVs[j].Split('x');

                    _Count = int.Parse(_KV[0]);
                    _Val = int.Parse(_KV[1]);
                    if (_Count < 0)
                    {
                        continue;
                    }
                    // Clamping keeps a run from writing past the array end. A negative result,
                    // where the start is already beyond the end, writes nothing.
                    _Count = Math.Min(_Count, ExplorationData.Length - calculatedIndex);
                    for (int k = 0; k < _Count; k++)
                    {
                        ExplorationData[calculatedIndex] = _Val == 1;
                        calculatedIndex++;
                    }
                }
            }
        }

        #endregion Chat

        #region Minimap

        /// <summary>
        /// Handles the Minimap
        /// </summary>
        /// <param name="___m_explored"></param>
        /// <param name="___m_fogTexture"></param>
        /// <param name="___m_tempPlayerInfo"></param>
        /// <returns></returns>
        [HarmonyPrefix]
        [HarmonyPatch(typeof(global::Minimap), "Update")]
        public static bool Prefix(ref bool[] ___m_explored, ref Texture2D ___m_fogTexture, ref List<ZNet.PlayerInfo> ___m_tempPlayerInfo)
        {
            try
            {
                // Config is loaded lazily on the first minimap update.
                InitConfig();

                ReduceCooldowns();

                // The toggle is checked before ModEnabled so the mod can be switched on while it
                // is off.
                CheckToggleModInput();

                if (ModEnabled)
                {
                    if (DataReadyForMerge)
                    {
                        // A pending merge is applied before sending, so a sync sent in the same
                        // frame already includes the received cells.
                        MergeReceivedMapData(ref ___m_explored, ref ___m_fogTexture);
                    }

                    SerializeAndShareMapData(ref ___m_explored);

                    PrintResolutionData(ref ___m_explored);
                }
            }
            catch (Exception ex)
            {
                new BepInEx.Logging.ConsoleLogListener().LogEvent(new object(), new BepInEx.Logging.LogEventArgs(ex.Message, BepInEx.Logging.LogLevel.Error, new BepInEx.Logging.ManualLogSource("MapSync Mod")));
            }

            return true;
        }

        /// <summary>
        /// Handles key input for prints the resolution of current explored data.
        /// </summary>
        /// <param name="___m_explored"></param>
        private static void PrintResolutionData(ref bool[] ___m_explored)
        {
            //Pressing the key for displaying resolution
            if (cooldownTimerResolution <= 0 && Input.GetKeyDown(Configuration.GetPrintResolutionKey()))
            {
                //Reset cooldown timer
                cooldownTimerResolution = cooldownTimerResolutionBase;

                PrintOut("Resolution:" + ___m_explored.Length.ToString());
            }
        }

        /// <summary>
        /// Handles input for packaging current exploration data to messages what will be sent to another player in te room.
        /// </summary>
        /// <param name="___m_explored"></param>
        private static void SerializeAndShareMapData(ref bool[] ___m_explored)
        {
            //Pressing key for synchronizing data
            if (cooldownTimer <= 0 && Input.GetKeyDown(Configuration.GetMapSyncKey()))
            {
                //Cooldown reset
                cooldownTimer = cooldownTimerBase;

                Chat chat = Chat.instance;

                // Chunking must mirror AssembleMapData: PacketNum chunks of _step cells, then the
                // remainder, all sent in one frame.
                int _step = ___m_explored.Length / PacketNum;
                
                        string _message = "";
                        int _count = _step;
                        int _spare = ___m_explored.Length - (_step * PacketNum);
                        for (int i = 0; i <= PacketNum; i++)
                        {
                            // Runs are written as {count}x{value}, separated by commas. For
                            // example, explored cells T,T,F give "START_0#2x1,1x0#END".
                            _message = $"START_{i}#";
                            int _value0 = 0;
                            int _value1 = 0;

                            if (i == PacketNum)
                            {
                                _count = _spare;
                            }

                            for (int j = 0; j < _count; j++)
                            {
                                if (___m_explored[i * _step + j])
                                {
                                    if (_value0 > 0)
                                    {
                                        _message += _value0.ToString() + "x0,";
                                        _value0 = 0;
                                    }

                                    _value1++;
                                }
                                else
                                {
                                    if (_value1 > 0)
                                    {
                                        _message += _value1.ToString() + "x1,";
                                        _value1 = 0;
                                    }

                                    _value0++;
                                }
                            }

                            // Only one of the two counters can be non-zero here, because each
                            // change of value flushes and resets the other. So at most one
                            // trailing run is added, without a comma.
                            if (_value0 > 0)
                            {
                                _message += _value0.ToString() + "x0";
                                _value0 = 0;
                            }
                            if (_value1 > 0)
                            {
                                _message += _value1.ToString() + "x1";
                                _value1 = 0;
                            }
                            _message += "#END";
                            
                    chat.SendText(global::Talker.Type.Whisper, _message);
                }
                

            }
        }

        /// <summary>
        /// Handles merging exploration data both for memory and for map texture as well.
        /// </summary>
        /// <param name="___m_explored"></param>
        /// <param name="___m_fogTexture"></param>
        private static void MergeReceivedMapData(ref bool[] ___m_explored, ref Texture2D ___m_fogTexture)
        {
            DataReadyForMerge = false;

            int _my = ___m_explored.Where(x => x).Count();
            int _other = ExplorationData.Where(x => x).Count();

            PrintOut("Explored by me : " + _my + ", explored by friend: " + _other);

            // Cells are matched by index, so both maps must have the same length. Otherwise the
            // received data is discarded.
            if (___m_explored.Length != ExplorationData.Length)
            {
                PrintOut("Map data resolution error.");
                Clear();
                return;
            }
            else
            {
                PrintOut("Your resolutions are the same: "+ ___m_explored.Length);
            }

            //Tabla Rasa
            int x2 = 2048;
            int y2 = 2048;

            // This assumes a 2048 x 2048 fog texture, since 2048 * 2048 = 4194304 cells, the same
            // as FullDataMessageNumber.
            Color32[] colors = new Color32[x2 * y2];
            for (int i = 0; i < colors.Length; i++)
            {
                colors[i].r = 255;
                colors[i].g = 255;
                colors[i].b = 255;
                colors[i].a = 255;
            }

            // The whole fog is rebuilt. Every pixel starts opaque white, and only explored cells
            // are cleared below.
            ___m_fogTexture.SetPixels32(colors);

            ___m_fogTexture.Apply();

            // Merging is an OR, so received data can add explored cells but never remove one.
            for (int i = 0; i < ___m_explored.Length; i++)
            {
                //Exploration merge where current and received data are joined to the current exploration data.
                ___m_explored[i] = ___m_explored[i] || ExplorationData[i];

                //Art
                int x = i % y2;
                // Cells are row-major with 2048 per row. For example, i = 4097 gives x = 1 and y =
                // 2, and y * y2 + x is i again.
                int y = i / y2;
                if (___m_explored[y * y2 + x])
                {
                    ___m_fogTexture.SetPixel(x, y, new Color(0, 0, 0, 0));
                }
            }

            PrintOut("3/4 Map data merge completed.");

            #region OTB

            //#Signature:Apply(updateMipmaps = true, makeNoLongerReadable = false)
            ___m_fogTexture.Apply();
            // Apply(true, false) recalculates mipmaps and keeps the texture readable for later
            // SetPixel calls.
            ___m_fogTexture.Apply(true, false);

            #endregion OTB

            PrintOut("4/4 Map texture data refreshed");

            //Cleaning the cache
            Clear();
        }
        #endregion Minimap

        #region Helper

        /// <summary>
        /// Handles the toggle key input for the mod and gives information about state change.
        /// </summary>
        private static void CheckToggleModInput()
        {
            //Pressing the key for turning on/off the mod.
            if (cooldownTimerToggle <= 0 && Input.GetKeyDown(Configuration.GetToggleModOnOffKeyValue()))
            {
                //Reset cooldown timer
                cooldownTimerToggle = cooldownTimerToggleBase;

                ModEnabled = !ModEnabled;

                if (ModEnabled)
                {
                    PrintOut("Map sync mod was enabled");
                }
                else
                {
                    PrintOut("Map sync mod was disabled");
                }
            }
        }

        /// <summary>
        /// Handles cooldowns of key presses
        /// </summary>
        private static void ReduceCooldowns()
        {
            //Cooldown
            cooldownTimer -= Time.deltaTime;

            //Resolution info
            cooldownTimerResolution -= Time.deltaTime;

            //Toggle
            cooldownTimerToggle -= Time.deltaTime;
        }

        /// <summary>
        /// Handles initial config load if it is not present.
        /// </summary>
        private static void InitConfig()
        {
            if (Configuration == null)
            {
                Configuration = ConfigurationLoader.LoadConfiguration();
                // EnabledOnStartup is read only once. After that, only the toggle key changes
                // ModEnabled.
                ModEnabled = Configuration.GetEnabledOnStartup();
            }
        }

        #endregion Helper
    }
}

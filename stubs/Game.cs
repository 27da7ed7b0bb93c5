// Stand-in for the game's own classes, which can't run here: only the members that the plugin
// calls or patches, and what the host's part sets. The patched methods are not inlined, so that
// Harmony's patches run when the host calls them.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game's console window.
/// </summary>
public class Console
{
    public static Console instance;

    public InputField m_input = new InputField();

    /// <summary>
    /// Shows a line to the player.
    /// </summary>
    public void Print(string text)
    {
        System.Console.WriteLine(text);
    }

    /// <summary>
    /// Run when the player submits the typed line.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void InputText()
    {
    }
}

/// <summary>
/// The game's chat.
/// </summary>
public class Chat
{
    public static Chat instance;

    /// <summary>
    /// Takes what is sent to the other players; set by the host.
    /// </summary>
    public Action<Talker.Type, string> m_sent;

    public void SendText(Talker.Type type, string text)
    {
        m_sent?.Invoke(type, text);
    }

    /// <summary>
    /// Run when a chat message arrives from a player.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnNewChatMessage(GameObject go, long senderID, Vector3 pos, Talker.Type type, string user, string text)
    {
    }
}

public class Talker
{
    public enum Type
    {
        Whisper
    }
}

public class Player
{
    public static Player m_localPlayer;

    private readonly long m_playerID;

    public Player(long playerID)
    {
        m_playerID = playerID;
    }

    public long GetPlayerID()
    {
        return m_playerID;
    }
}

public class ZNet
{
    public struct PlayerInfo
    {
    }
}

/// <summary>
/// The game's map: which cells the player has explored, and the fog over the rest.
/// </summary>
public class Minimap
{
    public bool[] m_explored = new bool[2048 * 2048];

    public Texture2D m_fogTexture = new Texture2D(2048, 2048);

    public List<ZNet.PlayerInfo> m_tempPlayerInfo = new List<ZNet.PlayerInfo>();

    public Minimap()
    {
        Color32[] fog = new Color32[2048 * 2048];
        Array.Fill(fog, new Color32(255, 255, 255, 255));
        m_fogTexture.SetPixels32(fog);
    }

    /// <summary>
    /// The per-frame call.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
    }
}

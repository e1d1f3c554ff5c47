/*
 * Carries chat between server and clients. Public lines go into a synced list that each client
 * turns into local log entries and an event. Private lines go to a single connection through a
 * target RPC. Player input arrives through a command that checks the sender, trims the text, and
 * either runs it as a slash command or broadcasts it colored and escaped. Clients that join late
 * replay the whole synced list without effects.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.Events;

public class ChatService : NetworkBehaviour
{
    /// <summary>
    /// History owned by the server, in which each add reaches clients through ChatLogUpdate.
    /// </summary>
    readonly SyncList<string> GlobalChatLogs = new SyncList<string>();

    public static ChatService instance;

    public static UnityEvent<string, bool> OnReceiveMessage = new();

    List<string> chatLogs = new List<string>();

    public string[] ChatLogs => chatLogs.ToArray();

    void Awake() {
        instance = this;
    }

    void Start()
    {
        GlobalChatLogs.Callback += ChatLogUpdate;
    }

    public override void OnStartClient()
    {
        // Replayed with fx off, so old lines trigger no effects on join.
        foreach (string log in GlobalChatLogs) ReceiveMessage(log, false);
    }

    void ChatLogUpdate(SyncList<string>.Operation op, int index, string oldItem, string newItem)
    {
        // Only additions are displayed, and only on a client, so a server without a local client
        // shows nothing.
        if (op == SyncList<string>.Operation.OP_ADD && isClient) ReceiveMessage(newItem);
    }

    void ReceiveMessage(string message, bool fx = true)
    {
        chatLogs.Add(message);
        OnReceiveMessage.Invoke(message, fx);
    }

    [Command(requiresAuthority = false)]
    public void SendPlayerMessage(string playerName, string content, NetworkConnectionToClient sender = null)
    {
        // The player is resolved from the sending connection, and messages with no known sender
        // are dropped.
        Player player = sender != null ? Player.Find(sender) : null;
        if (player == null) return;

        // Capped at 350 characters, and shorter text passes unchanged.
        content = content.Substring(0, Math.Min(350, content.Length));

        if (player.permissions.sendChatMessage) {
            if (content.StartsWith(CommandService.CMD_PREFIX)) {
                if (!CommandService.ExecuteCommand(player, content)) {
                    Server_SendMessageToClient(player.connectionToClient, "Command not found. Type \"help\" for a list of commands");
                }
            } else {
                // The color is the player's RGB as a hex tag, and NoParse stops the typed text
                // from adding tags of its own.
                Server_SendMessage($"<color=#{ColorUtility.ToHtmlStringRGB(player.PlayerColor)}><{player.Username}> {NoParse(content)}</color>");
                Debug.Log(player.Username + " says: " + content);
            }
        }
    }

    /// <summary>A player's text as it is typed: every '<' shown as a character, so it opens no rich-text tag.</summary>
    public static string NoParse(string text) => text.Replace("<", "<noparse><</noparse>");

    [Server]
    public void Server_SendMessage(string content) {
        GlobalChatLogs.Add(content);
    }

    [TargetRpc]
    public void Server_SendMessageToClient(NetworkConnection conn, string content)
    {
        ReceiveMessage(content);
    }

    /// <summary>
    /// Sends the line privately to each connection except the excluded one.
    /// </summary>
    public void Server_SendToEveryoneExcept(NetworkConnection excluded, string content) {
        foreach (NetworkConnectionToClient conn in NetworkServer.connections.Values) {
            if (conn != excluded) Server_SendMessageToClient(conn, content);
        }
    }
}

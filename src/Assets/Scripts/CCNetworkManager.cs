/*
 * Extends Mirror's network manager to join servers over the web transport and to report the
 * server's name, port, player count and capacity to a server list. On server start it fills that
 * listing from the server settings, posts it once and, if enabled, reposts it on a repeating
 * timer. On stop it removes the entry and cancels the timer. Readiness and disconnects refresh the
 * player count, and a leaving player is announced in chat to everyone else.
 */
using System.Collections.Generic;
using Mirror;
using Mirror.SimpleWeb;
using UnityEngine;

[RequireComponent(typeof(ServerListCommunicator))]
public class CCNetworkManager : NetworkManager
{
    [Tooltip("Should we auto-update the List Server periodically?")]
    [SerializeField] bool UpdateServerPeriodically = true;
    [Tooltip("Value in minutes. How often the server should phone home to update it's status.")]
    [SerializeField] int UpdateServerPeriod = 5;
    [Header("Server List")]
    public ServerListCommunicator serverListComm;

    /// <summary>
    /// Assigned in Awake, and the static JoinServer reads it.
    /// </summary>
    public static CCNetworkManager instance;

    [HideInInspector]
    public SimpleWebTransport webTransport;

    public override void Awake() {
        instance = this;
        base.Awake();
    }

    public override void Start() {
        base.Start();
        // Fetched in Start, so JoinServer relies on a SimpleWebTransport on this same object.
        webTransport = GetComponent<SimpleWebTransport>();
    }

    public static void JoinServer(string address, int port = -1) {
        // A port of -1 keeps the transport's configured port, and any other value is narrowed to
        // ushort.
        if (port != -1) instance.webTransport.port = (ushort)port;
        instance.networkAddress = address;
        instance.StartClient();
    }

    public override void OnStartServer() {
        maxConnections = ServerSettings.settings.playerLimit;

        if (serverListComm != null) {
            serverListComm.CurrentServerInfo.Name = ServerSettings.settings.serverName;
            serverListComm.CurrentServerInfo.Port = ServerSettings.settings.serverPort;
            serverListComm.CurrentServerInfo.PlayerCount = 0;
            serverListComm.CurrentServerInfo.PlayerCapacity = ServerSettings.settings.playerLimit;
            serverListComm.AddUpdateServerEntry();

            if (UpdateServerPeriodically)
                serverListComm.InvokeRepeating("AddUpdateServerEntry", UpdateServerPeriod*60, UpdateServerPeriod*60);
        }
    }

    public override void OnStopServer() {
        if (serverListComm != null) serverListComm.RemoveServerEntry();
        if (serverListComm != null) serverListComm.CancelInvoke("AddUpdateServerEntry");
    }

    public override void OnServerDisconnect(NetworkConnection conn) {
        Player player = Player.Find(conn);
        if (player != null) ChatService.instance.Server_SendToEveryoneExcept(conn, player.Username + " left the server");
        if (serverListComm != null)
        {
            serverListComm.CurrentServerInfo.PlayerCount = NetworkServer.connections.Count;
            // In Mirror the host's local connection has id 0, so the host leaving updates the
            // count without reposting.
            if (conn.connectionId != 0)
            {
                serverListComm.AddUpdateServerEntry();
            }
        }
        base.OnServerDisconnect(conn);
    }

    public override void OnServerReady(NetworkConnection conn)
    {
        base.OnServerReady(conn);
        if (serverListComm != null)
        {
            serverListComm.CurrentServerInfo.PlayerCount = NetworkServer.connections.Count;
            // As on disconnect, the host's own connection (id 0) updates the count without
            // reposting.
            if (conn.connectionId != 0)
            {
                serverListComm.AddUpdateServerEntry();
            }
        }
    }
}

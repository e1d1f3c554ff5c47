// Plain stand-in for Mirror and SimpleWebTransport: server and client live in one process, remote calls run in place.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mirror
{
    [AttributeUsage(AttributeTargets.Field)] public class SyncVarAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class CommandAttribute : Attribute { public bool requiresAuthority = true; }
    [AttributeUsage(AttributeTargets.Method)] public class TargetRpcAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ClientRpcAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ServerAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ClientAttribute : Attribute { }

    public class NetworkConnection
    {
        public int connectionId;
        public string address;

        public void Disconnect() => NetworkManager.singleton.ServerDisconnect(this);
    }
    public class NetworkConnectionToClient : NetworkConnection { }
    public class NetworkConnectionToServer : NetworkConnection { }

    public static class NetworkServer
    {
        public static bool active { get; internal set; }
        public static Dictionary<int, NetworkConnectionToClient> connections = new Dictionary<int, NetworkConnectionToClient>();
        /// <summary>The server side of this process's own client, the caller of every command.</summary>
        internal static NetworkConnectionToClient local;
        internal static int port;
    }

    public static class NetworkClient
    {
        public static bool active => isConnecting || isConnected;
        public static bool isConnected { get; internal set; }
        public static bool isConnecting { get; internal set; }
        public static bool isHostClient { get; internal set; }
        public static NetworkConnection connection { get; internal set; }
        public static Action<Exception> OnErrorEvent;
    }

    public static class NetworkTime
    {
        /// <summary>Round trip time in seconds: none within one process.</summary>
        public static double rtt => 0;
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isServer => NetworkServer.active;
        public bool isClient => NetworkClient.isConnected;
        public bool isLocalPlayer { get; internal set; }
        public NetworkConnectionToClient connectionToClient { get; internal set; }

        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }
        public virtual void OnStartLocalPlayer() { }
    }

    public class SyncList<T> : IEnumerable<T>
    {
        public enum Operation { OP_ADD, OP_CLEAR, OP_INSERT, OP_REMOVEAT, OP_SET }

        readonly List<T> items = new List<T>();
        public Action<Operation, int, T, T> Callback;

        public int Count => items.Count;
        public T this[int index] => items[index];

        public void Add(T item)
        {
            items.Add(item);
            Callback?.Invoke(Operation.OP_ADD, items.Count - 1, default, item);
        }
        public bool Remove(T item)
        {
            int index = items.IndexOf(item);
            if (index < 0) return false;
            items.RemoveAt(index);
            Callback?.Invoke(Operation.OP_REMOVEAT, index, item, default);
            return true;
        }

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;
        public static AsyncOperation loadingSceneAsync;

        public string networkAddress = "localhost";
        public int maxConnections = 100;
        public GameObject playerPrefab;
        public string onlineScene;
        public string offlineScene;

        public virtual void Awake() { singleton = this; }
        public virtual void Start() { }

        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnServerReady(NetworkConnection conn) { }
        public virtual void OnServerDisconnect(NetworkConnection conn)
        {
            foreach (NetworkBehaviour b in FindObjectsOfType<NetworkBehaviour>().Where(b => b.connectionToClient == conn))
                Destroy(b.gameObject);
        }

        ushort port => GetComponent<SimpleWeb.SimpleWebTransport>().port;
        static IEnumerable<NetworkBehaviour> Behaviours => FindObjectsOfType<NetworkBehaviour>();

        public void StartServer()
        {
            if (NetworkServer.active) return;
            Weaver.Apply();
            NetworkServer.active = true;
            NetworkServer.port = port;
            SceneManager.LoadScene(onlineScene);
            foreach (NetworkBehaviour b in Behaviours) b.OnStartServer();
            OnStartServer();
            Debug.Log("Server started on port " + port);
        }

        public void StartHost()
        {
            StartServer();
            NetworkClient.isHostClient = true;
            Connect(new Uri("ws://localhost:" + port));
        }

        public void StartClient() => Connect(new Uri($"ws://{networkAddress}:{port}"));

        void Connect(Uri uri)
        {
            Weaver.Apply();
            NetworkClient.isConnecting = true;
            Engine.NextFrame(() =>
            {
                NetworkClient.isConnecting = false;
                if (!NetworkServer.active || NetworkServer.port != uri.Port || !uri.IsLoopback || NetworkServer.connections.Count >= maxConnections)
                {
                    NetworkClient.OnErrorEvent?.Invoke(new SocketException((int)SocketError.ConnectionRefused));
                    StopClient();
                    return;
                }
                NetworkConnectionToClient conn = new NetworkConnectionToClient { connectionId = NetworkClient.isHostClient ? 0 : NetworkServer.connections.Keys.DefaultIfEmpty(0).Max() + 1, address = "localhost" };
                NetworkServer.connections[conn.connectionId] = NetworkServer.local = conn;
                NetworkClient.connection = new NetworkConnectionToServer { address = uri.Host };
                NetworkClient.isConnected = true;
                foreach (NetworkBehaviour b in Behaviours) b.OnStartClient();
                OnServerReady(conn);
                GameObject player = Instantiate(playerPrefab);
                NetworkBehaviour[] parts = player.GetComponents<NetworkBehaviour>();
                foreach (NetworkBehaviour b in parts) { b.connectionToClient = conn; b.isLocalPlayer = true; }
                foreach (NetworkBehaviour b in parts) b.OnStartServer();
                foreach (NetworkBehaviour b in parts) b.OnStartClient();
                foreach (NetworkBehaviour b in parts) b.OnStartLocalPlayer();
            });
        }

        /// <summary>The server drops a connection: the manager's callback, then the client that owned it stops.</summary>
        internal void ServerDisconnect(NetworkConnection conn)
        {
            if (!NetworkServer.connections.Remove(conn.connectionId)) return;
            OnServerDisconnect(conn);
            if (conn == NetworkServer.local) ClientStopped();
        }

        public void StopClient()
        {
            if (NetworkServer.local != null) ServerDisconnect(NetworkServer.local);
            else ClientStopped();
        }

        /// <summary>The client side of a stop: its state cleared, OnStopClient, the offline scene once nothing runs.</summary>
        void ClientStopped()
        {
            bool wasConnected = NetworkClient.isConnected;
            NetworkServer.local = null;
            NetworkClient.isConnected = NetworkClient.isConnecting = NetworkClient.isHostClient = false;
            NetworkClient.connection = null;
            if (wasConnected) foreach (NetworkBehaviour b in Behaviours) b.OnStopClient();
            if (!NetworkServer.active) LoadOfflineScene();
        }

        public void StopServer()
        {
            if (!NetworkServer.active) return;
            foreach (NetworkConnectionToClient conn in NetworkServer.connections.Values.ToArray()) ServerDisconnect(conn);
            foreach (NetworkBehaviour b in Behaviours) b.OnStopServer();
            OnStopServer();
            NetworkServer.active = false;
            LoadOfflineScene();
        }

        public void StopHost()
        {
            StopClient();
            StopServer();
        }

        void LoadOfflineScene()
        {
            if (!string.IsNullOrEmpty(offlineScene) && SceneManager.GetActiveScene().name != offlineScene)
                SceneManager.LoadScene(offlineScene);
        }
    }

    /// <summary>Does the part of Mirror's weaver that the game relies on: a command's connection parameter is its caller's,
    /// and remote calls to clients reach this process's client only while it is connected.</summary>
    static class Weaver
    {
        static bool applied;

        internal static void Apply()
        {
            if (applied) return;
            applied = true;
            Harmony harmony = new Harmony("CursorCraft.MirrorStandIn");
            MethodInfo command = typeof(Weaver).GetMethod(nameof(CommandPrefix), BindingFlags.Static | BindingFlags.NonPublic);
            MethodInfo rpc = typeof(Weaver).GetMethod(nameof(RpcPrefix), BindingFlags.Static | BindingFlags.NonPublic);
            foreach (Type type in AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetReferencedAssemblies().Any(r => r.Name == "Mirror")).SelectMany(a => a.GetTypes()))
                foreach (MethodInfo m in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.IsDefined(typeof(CommandAttribute)) && m.GetParameters().Any(p => p.ParameterType == typeof(NetworkConnectionToClient)))
                        harmony.Patch(m, new HarmonyMethod(command));
                    if (m.IsDefined(typeof(ClientRpcAttribute)) || m.IsDefined(typeof(TargetRpcAttribute)))
                        harmony.Patch(m, new HarmonyMethod(rpc));
                }
        }

        static void CommandPrefix(MethodBase __originalMethod, object[] __args)
        {
            ParameterInfo[] parameters = __originalMethod.GetParameters();
            for (int i = 0; i < parameters.Length; i++)
                if (parameters[i].ParameterType == typeof(NetworkConnectionToClient) && __args[i] == null) __args[i] = NetworkServer.local;
        }

        static bool RpcPrefix() => NetworkClient.isConnected;
    }
}

namespace Mirror.SimpleWeb
{
    public class SimpleWebTransport : MonoBehaviour
    {
        public ushort port = 7778;
    }
}

// Plain stand-in for Mirror and SimpleWebTransport: a host's own client runs in place; clients in other processes join over TCP, one JSON message a line.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

namespace Mirror
{
    /// <summary>
    /// Has no hook property, unlike Mirror's SyncVar, so no change callback can be named.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public class SyncVarAttribute : Attribute { }
    /// <summary>
    /// requiresAuthority is never read in this stub, so a command from any client runs; when it is
    /// true, Mirror refuses the command from a client without authority over the object.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)] public class CommandAttribute : Attribute { public bool requiresAuthority = true; }
    [AttributeUsage(AttributeTargets.Method)] public class TargetRpcAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ClientRpcAttribute : Attribute { }
    /// <summary>
    /// [Server] and [Client] are never read here, so such methods run on any side; Mirror's weaver
    /// makes them return early, with a warning, when the server or client is not active.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)] public class ServerAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ClientAttribute : Attribute { }

    public class NetworkConnection
    {
        public int connectionId;
        public string address;
        internal Link link;

        public void Disconnect() => NetworkManager.singleton.ServerDisconnect(this);
    }
    public class NetworkConnectionToClient : NetworkConnection { }
    public class NetworkConnectionToServer : NetworkConnection { }

    public static class NetworkServer
    {
        public static bool active { get; internal set; }
        public static Dictionary<int, NetworkConnectionToClient> connections = new Dictionary<int, NetworkConnectionToClient>();
        /// <summary>The server side of this process's own client, the caller of its commands.</summary>
        internal static NetworkConnectionToClient local;
        internal static int port;
        internal static NetworkConnectionToClient[] remote => connections.Values.Where(c => c.link != null).ToArray();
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
        /// <summary>Round trip time in seconds, from a remote client's pings; 0 for the host's own client.</summary>
        public static double rtt { get; internal set; }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        /// <summary>
        /// These are global here: isServer is true for every behaviour while a server runs, and
        /// isClient while the client is connected. In Mirror, both depend on whether this object is
        /// spawned on that side.
        /// </summary>
        public bool isServer => NetworkServer.active;
        public bool isClient => NetworkClient.isConnected;
        public bool isLocalPlayer { get; internal set; }
        public NetworkConnectionToClient connectionToClient { get; internal set; }
        internal uint netId;

        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }
        public virtual void OnStartLocalPlayer() { }
    }

    interface ISyncList
    {
        string Json { get; }
        void Load(string json, bool initial);
    }

    public class SyncList<T> : IEnumerable<T>, ISyncList
    {
        public enum Operation { OP_ADD, OP_CLEAR, OP_INSERT, OP_REMOVEAT, OP_SET }

        readonly List<T> items = new List<T>();
        public Action<Operation, int, T, T> Callback;
        string json; // the items as last written, until they change

        public int Count => items.Count;
        /// <summary>
        /// The indexer is read-only here, and Insert and Clear are absent though their operations
        /// are listed; Mirror's SyncList has them, and its indexer setter fires OP_SET.
        /// </summary>
        public T this[int index] => items[index];

        public void Add(T item)
        {
            items.Add(item);
            json = null;
            Callback?.Invoke(Operation.OP_ADD, items.Count - 1, default, item);
        }
        public bool Remove(T item)
        {
            int index = items.IndexOf(item);
            if (index < 0) return false;
            RemoveAt(index);
            return true;
        }
        void RemoveAt(int index)
        {
            T item = items[index];
            items.RemoveAt(index);
            json = null;
            Callback?.Invoke(Operation.OP_REMOVEAT, index, item, default);
        }

        string ISyncList.Json => json ??= Net.Write(items.ToArray(), typeof(T[]));
        /// <summary>A client takes the server's items: as they are at spawn, later by Remove and Add, firing Callback.</summary>
        void ISyncList.Load(string json, bool initial)
        {
            T[] now = (T[])Net.Read(json, typeof(T[]));
            if (initial) items.Clear();
            this.json = null;
            int same = 0;
            while (same < items.Count && same < now.Length && Equals(items[same], now[same])) same++;
            while (items.Count > same) RemoveAt(items.Count - 1);
            // After spawn, a client sees any change as removals from the end followed by adds. An
            // insert or set in the middle therefore fires OP_REMOVEAT and OP_ADD for each later
            // item, where Mirror fires the single operation made on the server.
            foreach (T item in now.Skip(same)) if (initial) items.Add(item); else Add(item);
        }

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;
        /// <summary>
        /// Never set in this stub, which loads scenes with SceneManager.LoadScene; Mirror holds its
        /// running scene load here.
        /// </summary>
        public static AsyncOperation loadingSceneAsync;

        public string networkAddress = "localhost";
        public int maxConnections = 100;
        public GameObject playerPrefab;
        public string onlineScene;
        public string offlineScene;

        internal static Link clientLink;
        static TcpListener listener;
        static uint nextNetId;
        static float nextPing;
        static readonly Dictionary<string, string> sent = new Dictionary<string, string>();

        /// <summary>
        /// Only sets singleton, whereas Mirror's NetworkManager by default also keeps itself across
        /// scene loads and destroys a second instance.
        /// </summary>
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
        static int NextConnectionId => NetworkServer.connections.Keys.DefaultIfEmpty(0).Max() + 1;

        public void StartServer()
        {
            if (NetworkServer.active) return;
            Weaver.Apply();
            TcpListener tcp = listener = TcpListener.Create(port);
            tcp.Start();
            new Thread(() => { try { while (true) new Link(tcp.AcceptTcpClient()); } catch (Exception) { } }) { IsBackground = true }.Start();
            NetworkServer.active = true;
            NetworkServer.port = port;
            sent.Clear();
            LoadOnlineScene();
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

        /// <summary>The online scene, its objects numbered in the same order on the server and on every client.</summary>
        void LoadOnlineScene()
        {
            SceneManager.LoadScene(onlineScene);
            Net.objects.Clear();
            nextNetId = 1;
            foreach (NetworkBehaviour b in Behaviours) Register(b, nextNetId++);
        }

        static void Register(NetworkBehaviour b, uint id) => Net.objects[b.netId = id] = b;

        /// <summary>A client of this process's server joins in place; any other server is reached over TCP.</summary>
        void Connect(Uri uri)
        {
            Weaver.Apply();
            NetworkClient.isConnecting = true;
            Engine.NextFrame(() =>
            {
                NetworkClient.isConnecting = false;
                bool local = NetworkServer.active && NetworkServer.port == uri.Port && uri.IsLoopback;
                TcpClient tcp = local ? null : new TcpClient();
                try
                {
                    if (local && NetworkServer.connections.Count >= maxConnections) throw new SocketException((int)SocketError.ConnectionRefused);
                    if (!local && !tcp.ConnectAsync(uri.Host, uri.Port).Wait(5000)) throw new TimeoutException("Connection timed out");
                }
                catch (Exception e)
                {
                    tcp?.Dispose();
                    NetworkClient.OnErrorEvent?.Invoke(e is AggregateException a ? a.InnerException : e);
                    StopClient();
                    return;
                }
                NetworkClient.connection = new NetworkConnectionToServer { address = uri.Host };
                NetworkClient.isConnected = true;
                if (!local)
                {
                    clientLink = new Link(tcp);
                    LoadOnlineScene();
                    clientLink.Send(new Net.Msg { type = "hello" });
                    return;
                }
                NetworkConnectionToClient conn = new NetworkConnectionToClient { connectionId = NetworkClient.isHostClient ? 0 : NextConnectionId, address = "localhost" };
                NetworkServer.connections[conn.connectionId] = NetworkServer.local = conn;
                foreach (NetworkBehaviour b in Behaviours) b.OnStartClient();
                AddPlayer(conn);
            });
        }

        /// <summary>A remote client said hello: refused at maxConnections, else it gets every object, then its player.</summary>
        void Accept(Link link)
        {
            if (NetworkServer.connections.Count >= maxConnections) { link.Close(); return; }
            NetworkConnectionToClient conn = link.conn = new NetworkConnectionToClient { connectionId = NextConnectionId, link = link };
            NetworkServer.connections[conn.connectionId] = conn;
            foreach (NetworkBehaviour b in Net.objects.Values.OrderBy(b => b.netId)) Spawn(conn, b);
            AddPlayer(conn);
        }

        /// <summary>OnServerReady, then the connection's own player, on the server and every client.</summary>
        void AddPlayer(NetworkConnectionToClient conn)
        {
            OnServerReady(conn);
            NetworkBehaviour[] parts = Instantiate(playerPrefab).GetComponents<NetworkBehaviour>();
            foreach (NetworkBehaviour b in parts) { b.connectionToClient = conn; b.isLocalPlayer = conn == NetworkServer.local; Register(b, nextNetId++); }
            foreach (NetworkBehaviour b in parts) b.OnStartServer();
            if (NetworkServer.local != null) foreach (NetworkBehaviour b in parts) b.OnStartClient();
            foreach (NetworkBehaviour b in parts) if (b.isLocalPlayer) b.OnStartLocalPlayer();
            foreach (NetworkConnectionToClient c in NetworkServer.remote) foreach (NetworkBehaviour b in parts) Spawn(c, b);
        }

        static void Spawn(NetworkConnection c, NetworkBehaviour b) =>
            c.link.Send(new Net.Msg { type = "spawn", id = b.netId, local = b.connectionToClient == c, args = Net.State(b) });

        /// <summary>A client gets an object (a scene object by number, else a new player), its state, then OnStartClient.</summary>
        void Spawned(Net.Msg msg, NetworkBehaviour b)
        {
            if (b == null)
            {
                NetworkBehaviour[] parts = Instantiate(playerPrefab).GetComponents<NetworkBehaviour>();
                for (int i = 0; i < parts.Length; i++) { parts[i].isLocalPlayer = msg.local; Register(parts[i], msg.id + (uint)i); }
                b = parts[0];
            }
            Net.Apply(b, msg.args, true);
            b.OnStartClient();
            if (b.isLocalPlayer) b.OnStartLocalPlayer();
        }

        void Update()
        {
            while (Net.inbox.TryDequeue(out (Link link, string line) item))
            {
                try { Receive(item.link, item.line); }
                catch (Exception e) { Debug.LogException(e is TargetInvocationException t ? t.InnerException : e); }
            }
            if (NetworkServer.active) SendChanges();
            if (clientLink != null && Time.time >= nextPing)
            {
                nextPing = Time.time + 2;
                clientLink.Send(new Net.Msg { type = "ping", args = new[] { Stopwatch.GetTimestamp().ToString() } });
            }
        }

        void Receive(Link link, string line)
        {
            if (link.closed) return;
            if (line == null)
            {
                if (link == clientLink) ClientStopped();
                else if (link.conn != null) ServerDisconnect(link.conn);
                return;
            }
            Net.Msg msg = JsonUtility.FromJson<Net.Msg>(line);
            Net.objects.TryGetValue(msg.id, out NetworkBehaviour b);
            switch (msg.type)
            {
                case "hello": Accept(link); break;
                case "cmd": Net.Call(b, msg, link.conn); break;
                case "ping": link.Send(new Net.Msg { type = "pong", args = msg.args }); break;
                case "pong": NetworkTime.rtt = (Stopwatch.GetTimestamp() - long.Parse(msg.args[0])) / (double)Stopwatch.Frequency; break;
                case "spawn": Spawned(msg, b); break;
                case "state": Net.Apply(b, msg.args, false); break;
                case "rpc": Net.Call(b, msg, NetworkClient.connection); break;
                case "del": Net.objects.Remove(msg.id); Destroy(b.gameObject); break;
            }
        }

        /// <summary>Changed [SyncVar]s and SyncLists go to the remote clients, as the weaver's setters do.</summary>
        static void SendChanges()
        {
            NetworkConnectionToClient[] remote = NetworkServer.remote;
            if (remote.Length == 0) return;
            foreach (NetworkBehaviour b in Net.objects.Values)
            {
                string[] state = Net.State(b);
                for (int i = 0; i < state.Length; i += 2)
                {
                    string key = b.netId + state[i];
                    if (sent.TryGetValue(key, out string old) && old == state[i + 1]) continue;
                    sent[key] = state[i + 1];
                    foreach (NetworkConnectionToClient c in remote) c.link.Send(new Net.Msg { type = "state", id = b.netId, args = new[] { state[i], state[i + 1] } });
                }
            }
        }

        /// <summary>The server drops a connection: the manager's callback, its objects gone from the clients, then the client that owned it stops.</summary>
        internal void ServerDisconnect(NetworkConnection conn)
        {
            if (!NetworkServer.connections.Remove(conn.connectionId)) return;
            OnServerDisconnect(conn);
            foreach (NetworkBehaviour b in Net.objects.Values.Where(b => b.connectionToClient == conn).ToArray())
            {
                Net.objects.Remove(b.netId);
                foreach (NetworkConnectionToClient c in NetworkServer.remote) c.link.Send(new Net.Msg { type = "del", id = b.netId });
            }
            conn.link?.Close();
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
            clientLink?.Close();
            clientLink = null;
            NetworkTime.rtt = 0;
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
            listener.Stop();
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

    /// <summary>The wire: messages and values as JSON, and the objects both sides know by number.</summary>
    static class Net
    {
        [Serializable] internal class Msg { public string type, name; public uint id; public bool local; public string[] args; }
        class Box<T> { public T value = default; }

        internal static readonly ConcurrentQueue<(Link, string)> inbox = new ConcurrentQueue<(Link, string)>();
        internal static readonly Dictionary<uint, NetworkBehaviour> objects = new Dictionary<uint, NetworkBehaviour>();

        internal static string Write(object value, Type type)
        {
            object box = Activator.CreateInstance(typeof(Box<>).MakeGenericType(type));
            box.GetType().GetField("value").SetValue(box, value);
            return JsonUtility.ToJson(box);
        }
        internal static object Read(string json, Type type)
        {
            Type box = typeof(Box<>).MakeGenericType(type);
            return box.GetField("value").GetValue(JsonUtility.FromJson(json, box));
        }

        static bool IsConnection(ParameterInfo p) => typeof(NetworkConnection).IsAssignableFrom(p.ParameterType);
        internal static string[] Pack(MethodBase m, object[] args) => m.GetParameters().Select((p, i) => IsConnection(p) ? "" : Write(args[i], p.ParameterType)).ToArray();

        /// <summary>Runs a command or RPC that arrived, with conn for its connection parameter.</summary>
        internal static void Call(NetworkBehaviour b, Msg msg, NetworkConnection conn)
        {
            MethodInfo m = b.GetType().GetMethod(msg.name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            m.Invoke(b, m.GetParameters().Select((p, i) => IsConnection(p) ? conn : Read(msg.args[i], p.ParameterType)).ToArray());
        }

        static FieldInfo[] Synced(NetworkBehaviour b) => b.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .Where(f => f.IsDefined(typeof(SyncVarAttribute)) || typeof(ISyncList).IsAssignableFrom(f.FieldType)).ToArray();

        /// <summary>Name and JSON of each [SyncVar] and SyncList, one after the other.</summary>
        internal static string[] State(NetworkBehaviour b) =>
            Synced(b).SelectMany(f => new[] { f.Name, f.GetValue(b) is ISyncList list ? list.Json : Write(f.GetValue(b), f.FieldType) }).ToArray();

        internal static void Apply(NetworkBehaviour b, string[] state, bool initial)
        {
            FieldInfo[] fields = Synced(b);
            for (int i = 0; i < state.Length; i += 2)
            {
                FieldInfo f = fields.First(s => s.Name == state[i]);
                if (f.GetValue(b) is ISyncList list) list.Load(state[i + 1], initial);
                else f.SetValue(b, Read(state[i + 1], f.FieldType));
            }
        }
    }

    /// <summary>One TCP connection: a thread reads its lines into Net.inbox, the main thread writes and handles them.</summary>
    class Link
    {
        readonly TcpClient tcp;
        readonly StreamWriter writer;
        internal NetworkConnectionToClient conn;
        internal bool closed;

        internal Link(TcpClient tcp)
        {
            this.tcp = tcp;
            tcp.NoDelay = true;
            writer = new StreamWriter(tcp.GetStream());
            new Thread(() =>
            {
                try
                {
                    StreamReader reader = new StreamReader(tcp.GetStream());
                    for (string line; (line = reader.ReadLine()) != null;) Net.inbox.Enqueue((this, line));
                }
                catch (Exception) { }
                Net.inbox.Enqueue((this, null));
            }) { IsBackground = true }.Start();
        }

        internal void Send(Net.Msg msg)
        {
            try { writer.WriteLine(JsonUtility.ToJson(msg)); writer.Flush(); }
            catch (Exception) { } // a broken connection is noticed by its reading thread
        }

        internal void Close()
        {
            closed = true;
            tcp.Close();
        }
    }

    /// <summary>Does the weaver's part: a remote client's command goes to the server, one run here gets its caller's connection;
    /// an RPC goes to the remote clients it is for, and runs here for this process's client.</summary>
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
                    if (m.IsDefined(typeof(CommandAttribute)))
                        harmony.Patch(m, new HarmonyMethod(command));
                    if (m.IsDefined(typeof(ClientRpcAttribute)) || m.IsDefined(typeof(TargetRpcAttribute)))
                        harmony.Patch(m, new HarmonyMethod(rpc));
                }
        }

        /// <summary>
        /// With no remote link, a command runs in place even when no server is active; Mirror logs
        /// an error and does not run a command called without an active client.
        /// </summary>
        static bool CommandPrefix(NetworkBehaviour __instance, MethodBase __originalMethod, object[] __args)
        {
            if (NetworkManager.clientLink != null)
            {
                NetworkManager.clientLink.Send(new Net.Msg { type = "cmd", id = __instance.netId, name = __originalMethod.Name, args = Net.Pack(__originalMethod, __args) });
                return false;
            }
            ParameterInfo[] parameters = __originalMethod.GetParameters();
            for (int i = 0; i < parameters.Length; i++)
                if (parameters[i].ParameterType == typeof(NetworkConnectionToClient) && __args[i] == null) __args[i] = NetworkServer.local;
            return true;
        }

        static bool RpcPrefix(NetworkBehaviour __instance, MethodBase __originalMethod, object[] __args)
        {
            // On a connected client that is not the server, an RPC call runs locally; Mirror logs
            // an error and skips an RPC called without an active server.
            if (!NetworkServer.active) return NetworkClient.isConnected;
            NetworkConnection target = __originalMethod.IsDefined(typeof(TargetRpcAttribute)) ? (NetworkConnection)__args[0] : null;
            Net.Msg msg = null;
            foreach (NetworkConnectionToClient c in NetworkServer.remote.Where(c => target == null || c == target))
                c.link.Send(msg ??= new Net.Msg { type = "rpc", id = __instance.netId, name = __originalMethod.Name, args = Net.Pack(__originalMethod, __args) });
            return NetworkClient.isConnected && (target == null || target == NetworkServer.local);
        }
    }
}

namespace Mirror.SimpleWeb
{
    public class SimpleWebTransport : MonoBehaviour
    {
        public ushort port = 7778;
    }
}

// Stand-in for the Mirror networking library: real messages between processes over TCP, one JSON line
// each. Clients send messages to the server's handlers; the server's spawned objects are made on every
// client from its spawnPrefabs, and their [SyncVar] fields follow the server's, frame by frame.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using UnityEngine;

namespace Mirror {
    public interface NetworkMessage { }

    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute { }

    public class NetworkBehaviour : MonoBehaviour {
        public bool isServer;
        public bool isLocalPlayer;
        public virtual void OnStartServer() { }
        public virtual void OnStartLocalPlayer() { }

        internal IEnumerable<FieldInfo> SyncVars() => GetType().GetFields().Where(f => f.IsDefined(typeof(SyncVarAttribute)));
    }

    public class NetworkConnection {
        readonly TcpClient client;
        readonly StreamWriter writer;

        internal NetworkConnection(TcpClient client) {
            this.client = client;
            writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
        }

        /// <summary>Hands each line read to received on a thread of its own, then calls closed.</summary>
        internal void Read(Action<string> received, Action closed) {
            var reader = new StreamReader(client.GetStream());
            new Thread(() => {
                try {
                    for (string line; (line = reader.ReadLine()) != null;) received(line);
                } catch (IOException) { }
                closed();
            }) { IsBackground = true }.Start();
        }

        internal void Send(string line) {
            try {
                writer.WriteLine(line);
            } catch (IOException) { } // a closed connection is reported by its reader
        }
    }

    /// <summary>A [SyncVar] value of a spawned object, as sent to clients.</summary>
    class SyncEntry {
        public int id;
        public string prefab;
        public int behaviour;
        public string field;
        public string value;
    }

    public static class NetworkServer {
        public static bool active;
        static readonly List<GameObject> spawned = new List<GameObject>();
        static readonly List<NetworkConnection> connections = new List<NetworkConnection>();
        static readonly Dictionary<string, Action<NetworkConnection, string>> handlers = new Dictionary<string, Action<NetworkConnection, string>>();
        static readonly Dictionary<(int, int, string), SyncEntry> sent = new Dictionary<(int, int, string), SyncEntry>();
        static readonly ConcurrentQueue<Action<NetworkManager>> events = new ConcurrentQueue<Action<NetworkManager>>();

        /// <summary>
        /// Spawn here needs neither an active server nor a NetworkIdentity, and it only marks and
        /// starts the behaviours; Mirror refuses both cases and sends a spawn message to the
        /// clients.
        /// </summary>
        public static void Spawn(GameObject obj) {
            spawned.Add(obj);
            foreach (NetworkBehaviour b in obj.transform.GetComponentsInChildren<NetworkBehaviour>(true)) {
                b.isServer = true;
                b.OnStartServer();
            }
        }

        public static void RegisterHandler<T>(Action<NetworkConnection, T> handler) where T : struct, NetworkMessage =>
            handlers[typeof(T).FullName] = (conn, json) => handler(conn, JsonSerializer.Deserialize<T>(json, JsonUtility.Options));

        internal static void Listen(int port) {
            var listener = new TcpListener(IPAddress.Any, port);
            listener.Start();
            active = true;
            new Thread(() => {
                while (true) {
                    var conn = new NetworkConnection(listener.AcceptTcpClient());
                    events.Enqueue(manager => {
                        SendChanges();
                        connections.Add(conn);
                        conn.Send(JsonSerializer.Serialize(sent.Values.ToList(), JsonUtility.Options));
                        manager.OnServerConnect(conn);
                    });
                    conn.Read(line => events.Enqueue(manager => Receive(conn, line)), () => events.Enqueue(manager => {
                        connections.Remove(conn);
                        manager.OnServerDisconnect(conn);
                    }));
                }
            }) { IsBackground = true }.Start();
        }

        static void Receive(NetworkConnection conn, string line) {
            string[] parts = line.Split('\t', 2);
            handlers[parts[0]](conn, parts[1]);
        }

        /// <summary>Runs on the main thread each frame: what arrived, then the values that changed.</summary>
        internal static void Update(NetworkManager manager) {
            while (events.TryDequeue(out var e)) e(manager);
            SendChanges();
        }

        static void SendChanges() {
            var changes = new List<SyncEntry>();
            for (int id = 0; id < spawned.Count; id++) {
                NetworkBehaviour[] behaviours = spawned[id].transform.GetComponentsInChildren<NetworkBehaviour>(true);
                for (int b = 0; b < behaviours.Length; b++) {
                    foreach (FieldInfo f in behaviours[b].SyncVars()) {
                        string value = JsonSerializer.Serialize(f.GetValue(behaviours[b]), f.FieldType, JsonUtility.Options);
                        if (sent.TryGetValue((id, b, f.Name), out SyncEntry last) && last.value == value) continue;
                        var entry = new SyncEntry { id = id, prefab = spawned[id].name.Replace("(Clone)", ""), behaviour = b, field = f.Name, value = value };
                        sent[(id, b, f.Name)] = entry;
                        changes.Add(entry);
                    }
                }
            }
            if (changes.Count == 0) return;
            string line = JsonSerializer.Serialize(changes, JsonUtility.Options);
            connections.ForEach(conn => conn.Send(line));
        }
    }

    public static class NetworkClient {
        static NetworkConnection connection;
        static readonly ConcurrentQueue<string> received = new ConcurrentQueue<string>();
        static readonly Dictionary<int, GameObject> objects = new Dictionary<int, GameObject>();

        /// <summary>
        /// This connects synchronously and reports success at once; Mirror's client connects in the
        /// background and reports the result later through callbacks.
        /// </summary>
        internal static bool Connect(string address, int port) {
            try {
                connection = new NetworkConnection(new TcpClient(address, port));
                connection.Read(received.Enqueue, () => { });
                return true;
            } catch (SocketException e) {
                Debug.LogError(string.Format("No server at {0}:{1}: {2}", address, port, e.Message));
                return false;
            }
        }

        public static void Send<T>(T message) where T : struct, NetworkMessage =>
            connection.Send(typeof(T).FullName + "\t" + JsonSerializer.Serialize(message, JsonUtility.Options));

        /// <summary>Makes the objects the server spawned and sets the values it sent.</summary>
        internal static void Update(List<GameObject> spawnPrefabs) {
            while (received.TryDequeue(out string line)) {
                foreach (SyncEntry entry in JsonSerializer.Deserialize<List<SyncEntry>>(line, JsonUtility.Options)) {
                    if (!objects.TryGetValue(entry.id, out GameObject obj)) {
                        objects[entry.id] = obj = UnityEngine.Object.Instantiate(spawnPrefabs.Find(p => p.name == entry.prefab));
                    }
                    NetworkBehaviour b = obj.transform.GetComponentsInChildren<NetworkBehaviour>(true)[entry.behaviour];
                    FieldInfo f = b.GetType().GetField(entry.field);
                    f.SetValue(b, JsonSerializer.Deserialize(entry.value, f.FieldType, JsonUtility.Options));
                }
            }
        }
    }

    public class NetworkManager : MonoBehaviour {
        public string networkAddress = "localhost";
        public int port = 7777;
        public GameObject playerPrefab;
        public List<GameObject> spawnPrefabs = new List<GameObject>();

        public void StartServer() {
            NetworkServer.Listen(port);
            OnStartServer();
        }

        /// <summary>Connects, then makes the local player (when there is a player prefab).</summary>
        public void StartClient() {
            // The player is made only in this process and is never spawned on the server or seen
            // by other clients; in Mirror the client asks the server to add a player, and the
            // server spawns it for everyone.
            if (!NetworkClient.Connect(networkAddress, port) || playerPrefab == null) return;
            var player = Instantiate(playerPrefab).GetComponent<NetworkBehaviour>();
            player.isLocalPlayer = true;
            player.OnStartLocalPlayer();
        }

        public virtual void OnStartServer() { }
        public virtual void OnServerConnect(NetworkConnection conn) { }
        public virtual void OnServerDisconnect(NetworkConnection conn) { }

        void Update() {
            if (NetworkServer.active) NetworkServer.Update(this);
            // When one process both serves and connects, its client side makes its own copies of
            // the objects it spawned; Mirror's host mode uses the server's objects instead.
            NetworkClient.Update(spawnPrefabs);
        }
    }
}

// Stand-in for Unity's UNET networking, in process: the host is server and local client at once, a
// remote game server is not rebuilt (StartClient only tries a real TCP connection and reports how it
// ended), commands and RPCs written to a NetworkWriter reach their registered delegate directly, and
// SyncVars with a hook are replicated once a frame as a client would receive them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class SyncVarAttribute : Attribute { public string hook; }
    public class CommandAttribute : Attribute { }
    public class ClientRpcAttribute : Attribute { }
    public class ServerAttribute : Attribute { }
    public class ServerCallbackAttribute : Attribute { }

    public struct NetworkInstanceId { public uint Value; }

    public struct NetworkHash128
    {
        /// <summary>
        /// Any text gives the same default hash here, so every pool's asset id is equal; UNET
        /// parses the hex text into a 128-bit asset id.
        /// </summary>
        public static NetworkHash128 Parse(string text) { return new NetworkHash128(); }
    }

    public class NetworkConnection { }

    public static class MsgType
    {
        public const short Rpc = 2, Command = 5;
    }

    public static class NetworkCRC
    {
        public static void RegisterBehaviour(string name, int channel) { }
    }

    public class NetworkWriter
    {
        internal readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter w;
        public NetworkWriter() { w = new BinaryWriter(stream); }
        public void Write(short v) { w.Write(v); }
        public void Write(float v) { w.Write(v); }
        public void Write(Vector3 v) { w.Write(v.x); w.Write(v.y); w.Write(v.z); }
        public void Write(Quaternion q) { w.Write(q.x); w.Write(q.y); w.Write(q.z); w.Write(q.w); }
        public void Write(NetworkInstanceId id) { w.Write(id.Value); }
        /// <summary>
        /// Writes a fixed four bytes, and ReadPackedUInt32 reads them back the same way; UNET
        /// writes a variable-length packed integer.
        /// </summary>
        public void WritePackedUInt32(uint v) { w.Write(v); }
    }

    public class NetworkReader
    {
        readonly BinaryReader r;
        public NetworkReader(byte[] data) { r = new BinaryReader(new MemoryStream(data)); }
        public short ReadInt16() { return r.ReadInt16(); }
        public float ReadSingle() { return r.ReadSingle(); }
        public uint ReadPackedUInt32() { return r.ReadUInt32(); }
        public NetworkInstanceId ReadNetworkId() { return new NetworkInstanceId { Value = r.ReadUInt32() }; }
        public Vector3 ReadVector3() { return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle()); }
        public Quaternion ReadQuaternion() { return new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle()); }
    }

    public class NetworkIdentity : Component
    {
        internal bool spawned;
        public NetworkInstanceId netId { get; internal set; }
        public bool isLocalPlayer { get; internal set; }
        public bool hasAuthority { get; internal set; }
        internal override void OnClone() { spawned = isLocalPlayer = hasAuthority = false; }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public delegate void CmdDelegate(NetworkBehaviour obj, NetworkReader reader);
        static Dictionary<int, CmdDelegate> handlers = new Dictionary<int, CmdDelegate>();
        static readonly Dictionary<Type, FieldInfo[]> hooked = new Dictionary<Type, FieldInfo[]>();
        Dictionary<FieldInfo, object> sent = new Dictionary<FieldInfo, object>();

        NetworkIdentity identity { get { return GetComponent<NetworkIdentity>(); } }
        bool spawned { get { return identity != null && identity.spawned; } }
        public bool isServer { get { return NetworkServer.active && spawned; } }
        public bool isClient { get { return NetworkClient.active && spawned; } }
        public bool isLocalPlayer { get { return spawned && identity.isLocalPlayer; } }
        public bool hasAuthority { get { return spawned && identity.hasAuthority; } }

        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnNetworkDestroy() { }
        public virtual bool OnSerialize(NetworkWriter writer, bool initialState) { return false; }
        public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }

        public static void RegisterCommandDelegate(Type invokeClass, int cmdHash, CmdDelegate func) { handlers[cmdHash] = func; }
        public static void RegisterRpcDelegate(Type invokeClass, int cmdHash, CmdDelegate func) { handlers[cmdHash] = func; }

        protected void SendCommandInternal(NetworkWriter writer, int channelId, string cmdName) { Deliver(writer); }
        protected void SendRPCInternal(NetworkWriter writer, int channelId, string rpcName) { Deliver(writer); }

        void Deliver(NetworkWriter writer)
        {
            var reader = new NetworkReader(writer.stream.ToArray());
            reader.ReadInt16();
            reader.ReadInt16();
            var handler = handlers[(int)reader.ReadPackedUInt32()];
            reader.ReadNetworkId();
            // The handler always runs on the sending behaviour itself, and the network id read
            // above is ignored; UNET finds the target object by that id.
            handler(this, reader);
        }

        internal override void OnClone()
        {
            base.OnClone();
            sent = new Dictionary<FieldInfo, object>();
        }

        FieldInfo[] Hooked()
        {
            FieldInfo[] fields;
            if (!hooked.TryGetValue(GetType(), out fields))
                hooked[GetType()] = fields = GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(f => f.GetCustomAttribute<SyncVarAttribute>()?.hook != null).ToArray();
            return fields;
        }

        internal void OnSpawn()
        {
            foreach (var f in Hooked()) sent[f] = f.GetValue(this);
        }

        // A changed hooked SyncVar arrives as on a client: the old value is put back and the hook gets the new one.
        internal override void NetworkFrame()
        {
            if (!isClient) return;
            foreach (var f in Hooked())
            {
                object value = f.GetValue(this), last;
                if (!sent.TryGetValue(f, out last) || Equals(value, last)) continue;
                f.SetValue(this, last);
                sent[f] = value;
                Engine.Send(this, f.GetCustomAttribute<SyncVarAttribute>().hook, value);
            }
        }
    }

    public static class NetworkClient
    {
        public static bool active;
    }

    public static class NetworkServer
    {
        public static bool active;
        static uint nextId;

        public static void Spawn(GameObject go)
        {
            var identity = go.GetComponent<NetworkIdentity>();
            identity.spawned = true;
            identity.netId = new NetworkInstanceId { Value = ++nextId };
            var behaviours = go.GetComponentsInChildren<NetworkBehaviour>();
            foreach (var b in behaviours) b.OnSpawn();
            foreach (var b in behaviours) Engine.Try(b.OnStartServer);
            foreach (var b in behaviours) Engine.Try(b.OnStartClient);
        }

        public static void Spawn(GameObject go, NetworkHash128 assetId) { Spawn(go); }

        public static void UnSpawn(GameObject go) { go.GetComponent<NetworkIdentity>().spawned = false; }

        public static void Destroy(GameObject go)
        {
            foreach (var b in go.GetComponentsInChildren<NetworkBehaviour>()) Engine.Try(b.OnNetworkDestroy);
            UnSpawn(go);
            Object.Destroy(go);
        }

        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            var identity = player.GetComponent<NetworkIdentity>();
            // Every added player becomes the local player with authority, as the host's own client
            // is the only one here; UNET sets these only on the client that owns the connection.
            identity.isLocalPlayer = identity.hasAuthority = true;
            Spawn(player);
            return true;
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;
        public string networkAddress = "localhost", onlineScene, offlineScene;
        public int networkPort = 7777;
        public GameObject playerPrefab;

        void Awake()
        {
            if (singleton == null) singleton = this;
        }

        public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId) { }
        public virtual void OnClientError(NetworkConnection conn, int errorCode) { }
        public virtual void OnClientDisconnect(NetworkConnection conn) { }

        public void StartHost()
        {
            NetworkServer.active = NetworkClient.active = true;
            Engine.LoadScene(onlineScene, () =>
            {
                foreach (var go in Engine.objects.Where(g => g.live && g.GetComponent<NetworkIdentity>() != null).ToArray())
                    NetworkServer.Spawn(go);
                Engine.Try(() => OnServerAddPlayer(new NetworkConnection(), 0));
            });
        }

        public void StopServer()
        {
            NetworkServer.active = false;
            Engine.LoadScene(offlineScene);
        }

        public void StopClient()
        {
            NetworkClient.active = false;
            Engine.LoadScene(offlineScene);
        }

        // Tries a real TCP connection; its ending (refused, timed out or closed) is reported on a later frame.
        public void StartClient()
        {
            NetworkClient.active = true;
            var socket = new TcpClient();
            Task connect = socket.ConnectAsync(networkAddress, networkPort);
            var deadline = DateTime.UtcNow.AddSeconds(10);
            var conn = new NetworkConnection();
            Action poll = null;
            poll = () =>
            {
                // Frames run faster than real time: each waits a little for the answer.
                if (!((IAsyncResult)connect).AsyncWaitHandle.WaitOne(50) && DateTime.UtcNow < deadline) { Engine.Delay(0, poll); return; }
                // An accepted connection is closed at once: no game server stand-in is behind it.
                socket.Dispose();
                NetworkClient.active = false;
                var error = connect.Exception?.InnerException as SocketException;
                if (error != null) OnClientError(conn, (int)error.SocketErrorCode);
                else OnClientDisconnect(conn);
            };
            Engine.Delay(0, poll);
        }
    }
}

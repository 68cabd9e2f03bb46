// Stand-in for the Unity engine's UNet networking (UnityEngine.Networking), host mode only:
// one process is server and local client; remote clients are not rebuilt. Commands and RPCs are
// written, read back and run locally; SyncVar hooks are called after each frame for changed values.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Networking
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ClientRpcAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ServerAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SyncVarAttribute : Attribute
    {
        public string hook;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class NetworkSettingsAttribute : Attribute
    {
        public int channel;
        public float sendInterval = 0.1f;
    }

    public struct NetworkInstanceId
    {
        readonly uint value;

        public NetworkInstanceId(uint value) { this.value = value; }

        public uint Value { get { return value; } }

        public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) { return a.value == b.value; }
        public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) { return a.value != b.value; }

        public override bool Equals(object other) { return other is NetworkInstanceId id && id.value == value; }
        public override int GetHashCode() { return (int)value; }
        public override string ToString() { return value.ToString(); }
    }

    public class NetworkIdentity : Component
    {
        public NetworkInstanceId netId { get; internal set; }
        public bool isLocalPlayer { get; internal set; }
        internal bool spawned, sceneObject;

        internal override void ResetEngineState()
        {
            netId = default(NetworkInstanceId);
            isLocalPlayer = spawned = sceneObject = false;
        }
    }

    public class NetworkConnection { }

    public static class NetworkServer
    {
        public static bool active { get; internal set; }
        static uint lastNetId;
        internal static readonly Dictionary<NetworkInstanceId, GameObject> spawned = new Dictionary<NetworkInstanceId, GameObject>();
        static readonly Dictionary<NetworkBehaviour, Dictionary<FieldInfo, object>> seen = new Dictionary<NetworkBehaviour, Dictionary<FieldInfo, object>>();

        internal static void Reset()
        {
            active = NetworkClient.active = false;
            spawned.Clear();
            seen.Clear();
        }

        // Gives the object the next netId; what its SyncVars hold now is what the local client has seen.
        public static void Spawn(GameObject obj)
        {
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            identity.netId = new NetworkInstanceId(++lastNetId);
            identity.spawned = true;
            spawned[identity.netId] = obj;
            foreach (NetworkBehaviour behaviour in obj.components.OfType<NetworkBehaviour>())
            {
                seen[behaviour] = HookedFields(behaviour.GetType()).ToDictionary(f => f, f => f.GetValue(behaviour));
            }
        }

        internal static void Unspawn(GameObject obj)
        {
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            spawned.Remove(identity.netId);
            identity.spawned = identity.isLocalPlayer = false;
            foreach (NetworkBehaviour behaviour in obj.components.OfType<NetworkBehaviour>())
            {
                seen.Remove(behaviour);
            }
        }

        public static GameObject FindLocalObject(NetworkInstanceId netId)
        {
            return spawned.TryGetValue(netId, out GameObject obj) && obj != null ? obj : null;
        }

        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            Spawn(player);
            player.GetComponent<NetworkIdentity>().isLocalPlayer = conn == NetworkManager.hostConnection;
            if (conn == NetworkManager.hostConnection)
            {
                foreach (NetworkBehaviour behaviour in player.components.OfType<NetworkBehaviour>())
                {
                    behaviour.OnStartLocalPlayer();
                }
            }
            return true;
        }

        static IEnumerable<FieldInfo> HookedFields(Type type)
        {
            for (Type t = type; t != typeof(NetworkBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.GetCustomAttribute<SyncVarAttribute>()?.hook != null)
                    {
                        yield return field;
                    }
                }
            }
        }

        // The local client's side of the SyncVars: a hooked field that changed has its hook called with the new value.
        internal static void ReplicateSyncVars()
        {
            foreach (var entry in seen.ToList())
            {
                NetworkBehaviour behaviour = entry.Key;
                if (behaviour == null || !behaviour.gameObject.Live)
                {
                    continue;
                }
                foreach (var field in entry.Value.Keys.ToList())
                {
                    object value = field.GetValue(behaviour);
                    if (!Equals(value, entry.Value[field]))
                    {
                        // On a UNet host the hook runs inside the assignment, before the field
                        // changes. Here it runs after the frame, and the field already holds the
                        // new value.
                        Engine.Send(behaviour, field.GetCustomAttribute<SyncVarAttribute>().hook, value);
                        entry.Value[field] = field.GetValue(behaviour);
                    }
                }
            }
        }
    }

    public static class NetworkClient
    {
        public static bool active { get; internal set; }
    }

    public static class ClientScene
    {
        public static GameObject FindLocalObject(NetworkInstanceId netId)
        {
            return NetworkServer.FindLocalObject(netId);
        }

        // The host's add-player request: the message goes to the manager's OnServerAddPlayer as written.
        public static bool AddPlayer(NetworkConnection readyConn, short playerControllerId, MessageBase extraMessage)
        {
            var writer = new NetworkWriter();
            extraMessage.Serialize(writer);
            NetworkManager.singleton.OnServerAddPlayer(readyConn, playerControllerId, new NetworkReader(writer.ToArray()));
            return true;
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public delegate void CmdDelegate(NetworkBehaviour obj, NetworkReader reader);

        static readonly Dictionary<int, (Type type, CmdDelegate call)> delegates = new Dictionary<int, (Type, CmdDelegate)>();

        NetworkIdentity Identity { get { return GetComponent<NetworkIdentity>(); } }

        public bool isServer { get { return NetworkServer.active && Identity is { spawned: true }; } }
        public bool isClient { get { return NetworkClient.active && Identity is { spawned: true }; } }
        public bool isLocalPlayer { get { return Identity is { isLocalPlayer: true }; } }
        public NetworkInstanceId netId { get { return Identity is NetworkIdentity id ? id.netId : default(NetworkInstanceId); } }

        public virtual void OnStartLocalPlayer() { }
        public virtual bool OnSerialize(NetworkWriter writer, bool initialState) { return false; }
        public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }

        protected static void RegisterCommandDelegate(Type invokeClass, int cmdHash, CmdDelegate func) { delegates[cmdHash] = (invokeClass, func); }
        protected static void RegisterRpcDelegate(Type invokeClass, int cmdHash, CmdDelegate func) { delegates[cmdHash] = (invokeClass, func); }

        /// <summary>
        /// Runs at once in this process, with no authority check and with the channel and name
        /// ignored. UNet instead sends the command to the server and warns when the object has no
        /// authority.
        /// </summary>
        protected void SendCommandInternal(NetworkWriter writer, int channelId, string cmdName) { Deliver(writer); }
        /// <summary>
        /// Nothing checks that the server is active, unlike UNet, which reports an RPC called on a
        /// client. The call runs here at once instead of going out to every client.
        /// </summary>
        protected void SendRPCInternal(NetworkWriter writer, int channelId, string rpcName) { Deliver(writer); }

        // Reads the message back: size, message type, hash, netId, then the arguments for the registered delegate.
        static void Deliver(NetworkWriter writer)
        {
            var reader = new NetworkReader(writer.ToArray());
            reader.ReadInt16();
            reader.ReadInt16();
            var (type, call) = delegates[(int)reader.ReadPackedUInt32()];
            GameObject target = NetworkServer.FindLocalObject(reader.ReadNetworkId());
            var behaviour = target?.components.FirstOrDefault(c => type.IsInstanceOfType(c)) as NetworkBehaviour;
            if (behaviour != null)
            {
                call(behaviour, reader);
            }
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;
        internal static NetworkConnection hostConnection;
        static readonly List<Transform> startPositions = new List<Transform>();

        internal static void Reset()
        {
            singleton = null;
            hostConnection = null;
            startPositions.Clear();
        }

        void Awake()
        {
            singleton = this;
        }

        public static void RegisterStartPosition(Transform start) { startPositions.Add(start); }

        public Transform GetStartPosition() { return startPositions.FirstOrDefault(t => t != null); }

        // Server and local client at once: the networked scene objects are spawned and activated, then the host connects.
        public void StartHost()
        {
            // StartHost here returns nothing, where UNet's StartHost returns the local
            // NetworkClient.
            NetworkServer.active = NetworkClient.active = true;
            foreach (GameObject obj in Engine.objects.Where(o => o.InScene && o.GetComponent<NetworkIdentity>() != null).ToList())
            {
                obj.GetComponent<NetworkIdentity>().sceneObject = true;
                NetworkServer.Spawn(obj);
                obj.SetActive(true);
            }
            hostConnection = new NetworkConnection();
            OnClientConnect(hostConnection);
        }

        public void StopHost()
        {
            OnStopClient();
            foreach (GameObject obj in NetworkServer.spawned.Values.Where(o => o != null).ToList())
            {
                if (obj.GetComponent<NetworkIdentity>().sceneObject)
                {
                    obj.SetActive(false);
                }
                else
                {
                    Destroy(obj);
                }
                NetworkServer.Unspawn(obj);
            }
            NetworkServer.active = NetworkClient.active = false;
            hostConnection = null;
        }

        public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId, NetworkReader extraMessageReader) { }
        public virtual void OnClientConnect(NetworkConnection conn) { }
        public virtual void OnStopClient() { }
        public virtual void OnClientSceneChanged(NetworkConnection conn) { }
    }

    public abstract class MessageBase
    {
        public virtual void Serialize(NetworkWriter writer) { }
        public virtual void Deserialize(NetworkReader reader) { }
    }

    public class NetworkWriter
    {
        readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter writer;

        public NetworkWriter() { writer = new BinaryWriter(stream); }

        public void Write(short value) { writer.Write(value); }
        public void Write(float value) { writer.Write(value); }
        public void Write(NetworkInstanceId value) { WritePackedUInt32(value.Value); }

        // Seven bits a byte, the high bit saying that more follow.
        public void WritePackedUInt32(uint value)
        {
            // UNet packs differently, fitting values up to 240 in one byte and writing larger ones
            // after a marker byte. These bytes therefore do not match UNet's; only this writer and
            // this reader agree with each other.
            for (; value >= 0x80; value >>= 7)
            {
                writer.Write((byte)(value | 0x80));
            }
            writer.Write((byte)value);
        }

        public byte[] ToArray() { return stream.ToArray(); }
    }

    public class NetworkReader
    {
        readonly BinaryReader reader;

        public NetworkReader(byte[] buffer) { reader = new BinaryReader(new MemoryStream(buffer)); }

        public short ReadInt16() { return reader.ReadInt16(); }
        public float ReadSingle() { return reader.ReadSingle(); }
        public NetworkInstanceId ReadNetworkId() { return new NetworkInstanceId(ReadPackedUInt32()); }

        public uint ReadPackedUInt32()
        {
            uint value = 0;
            for (int shift = 0; ; shift += 7)
            {
                byte b = reader.ReadByte();
                value |= (uint)(b & 0x7F) << shift;
                if (b < 0x80)
                {
                    return value;
                }
            }
        }

        public T ReadMessage<T>() where T : MessageBase, new()
        {
            var message = new T();
            message.Deserialize(this);
            return message;
        }
    }

    public static class NetworkCRC
    {
        static readonly Dictionary<string, int> behaviours = new Dictionary<string, int>();

        public static void RegisterBehaviour(string name, int channel) { behaviours[name] = channel; }
    }
}

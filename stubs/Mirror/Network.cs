// Stand-in for Mirror's networking core in host mode, in one process with no transport: NetworkIdentity,
// NetworkBehaviour, NetworkServer, NetworkClient, connections, messages, SyncVar hooks. NetworkServer.ConnectRemote
// is the host's part.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Mirror
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute
    {
        public string hook;
    }

    /// <summary>Markers: the host runs a command, an RPC or a server method as a plain call.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ServerAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute
    {
        public bool requiresAuthority = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }

    public static class Channels
    {
        public const int Reliable = 0;
    }

    public enum SceneOperation : byte { Normal }

    public struct SceneMessage
    {
        public string sceneName;
        public SceneOperation sceneOperation;
        public bool customHandling;
    }

    public class NetworkIdentity : MonoBehaviour
    {
        [NonSerialized] uint id;
        [NonSerialized] internal NetworkConnectionToClient owner;

        public uint netId => id;
        public NetworkConnectionToClient connectionToClient => owner;
        public bool isServer => id != 0 && NetworkServer.active;
        public bool isClient => id != 0 && NetworkClient.active;
        public bool isLocalPlayer => id != 0 && NetworkClient.active && NetworkServer.localConnection?.identity == this;
        public bool isOwned => id != 0 && owner != null && owner == NetworkServer.localConnection;

        internal void Spawned(uint netId) => id = netId;

        internal void Unspawned()
        {
            if (id == 0) return;
            NetworkServer.spawned.Remove(id);
            if (owner != null && ReferenceEquals(owner.identity, this)) owner.identity = null;
            id = 0;
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkIdentity netIdentity
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                    if (t.TryGetComponent(out NetworkIdentity identity)) return identity;
                return null;
            }
        }

        public uint netId => netIdentity?.netId ?? 0;
        public bool isServer => netIdentity?.isServer ?? false;
        public bool isClient => netIdentity?.isClient ?? false;
        public bool isLocalPlayer => netIdentity?.isLocalPlayer ?? false;
        public bool isOwned => netIdentity?.isOwned ?? false;
        public NetworkConnectionToClient connectionToClient => netIdentity?.connectionToClient;

        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }
        public virtual void OnStartLocalPlayer() { }
        public virtual void OnStopLocalPlayer() { }
        public virtual void OnStartAuthority() { }
        public virtual void OnStopAuthority() { }
    }

    public class NetworkConnectionToClient
    {
        public readonly int connectionId;
        public NetworkIdentity identity { get; internal set; }

        internal NetworkConnectionToClient(int connectionId) { this.connectionId = connectionId; }

        /// <summary>A scene message to the host's own connection loads that scene here; other clients run in no process here.</summary>
        public void Send<T>(T message, int channelId = Channels.Reliable) where T : struct
        {
            if (message is SceneMessage scene && this == NetworkServer.localConnection && !scene.customHandling)
                UnityEngine.SceneManagement.SceneManager.LoadScene(scene.sceneName);
            else
                Debug.Log($"[transport] connection {connectionId} <- {typeof(T).Name}");
        }

        public override string ToString() => $"connection({connectionId})";
    }

    public static class NetworkClient
    {
        public static bool active { get; internal set; }
        public static bool isConnected { get; internal set; }
    }

    public static class NetworkServer
    {
        public static bool active { get; internal set; }
        public static readonly Dictionary<int, NetworkConnectionToClient> connections = new Dictionary<int, NetworkConnectionToClient>();
        public static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();

        internal static NetworkConnectionToClient localConnection;
        static uint nextNetId = 1;
        static int nextConnectionId = 1;
        static readonly Dictionary<NetworkBehaviour, object[]> seen = new Dictionary<NetworkBehaviour, object[]>();
        static readonly Dictionary<Type, (FieldInfo field, MethodInfo hook)[]> hooks = new Dictionary<Type, (FieldInfo, MethodInfo)[]>();

        internal static void Reset()
        {
            active = NetworkClient.active = NetworkClient.isConnected = false;
            connections.Clear();
            spawned.Clear();
            seen.Clear();
            localConnection = null;
            nextNetId = 1;
            nextConnectionId = 1;
            NetworkManager.singleton = null;
        }

        internal static NetworkConnectionToClient Connect(bool local)
        {
            var conn = new NetworkConnectionToClient(local ? 0 : nextConnectionId++);
            if (local) localConnection = conn;
            connections[conn.connectionId] = conn;
            return conn;
        }

        /// <summary>Plays the transport for another player's client: a new connection joins and the manager handles it.</summary>
        public static NetworkConnectionToClient ConnectRemote()
        {
            NetworkConnectionToClient conn = Connect(false);
            NetworkManager.singleton.OnServerConnect(conn);
            NetworkManager.singleton.OnServerAddPlayer(conn);
            return conn;
        }

        static IEnumerable<NetworkBehaviour> Behaviours(NetworkIdentity identity)
            => identity.GetComponentsInChildren<NetworkBehaviour>().Where(b => b.netIdentity == identity).ToList();

        public static void Spawn(GameObject obj, NetworkConnectionToClient ownerConnection = null)
        {
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            // Here a missing NetworkIdentity, an object already spawned or a server that is not
            // active makes Spawn return with no message; Mirror logs an error or a warning for
            // each of these.
            if (identity == null || identity.netId != 0 || !active) return;
            identity.Spawned(nextNetId++);
            if (ownerConnection != null) identity.owner = ownerConnection;
            spawned[identity.netId] = identity;
            var behaviours = Behaviours(identity);
            foreach (NetworkBehaviour b in behaviours) CheckSyncVars(b, false);
            foreach (NetworkBehaviour b in behaviours) b.OnStartServer();
            if (NetworkClient.active)
                foreach (NetworkBehaviour b in behaviours) b.OnStartClient();
            if (identity.isLocalPlayer)
            {
                foreach (NetworkBehaviour b in behaviours) b.OnStartAuthority();
                foreach (NetworkBehaviour b in behaviours) b.OnStartLocalPlayer();
            }
        }

        public static void AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
        {
            conn.identity = player.GetComponent<NetworkIdentity>();
            Spawn(player, conn);
        }

        public static void ReplacePlayerForConnection(NetworkConnectionToClient conn, GameObject player)
        {
            NetworkIdentity old = conn.identity;
            if (old != null && conn == localConnection)
                foreach (NetworkBehaviour b in Behaviours(old)) b.OnStopLocalPlayer();
            AddPlayerForConnection(conn, player);
        }

        /// <summary>The objects laid in the scene with a NetworkIdentity, spawned when the server starts and after each scene change.</summary>
        internal static void SpawnObjects()
        {
            foreach (NetworkIdentity identity in UnityEngine.Object.FindObjectsOfType<NetworkIdentity>())
                if (identity.netId == 0) Spawn(identity.gameObject);
        }

        public static void Destroy(GameObject obj)
        {
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (identity != null && identity.netId != 0)
            {
                var behaviours = Behaviours(identity);
                if (NetworkClient.active)
                    foreach (NetworkBehaviour b in behaviours) b.OnStopClient();
                foreach (NetworkBehaviour b in behaviours) b.OnStopServer();
                identity.Unspawned();
            }
            UnityEngine.Object.Destroy(obj);
        }

        internal static void Shutdown()
        {
            foreach (NetworkIdentity identity in spawned.Values.ToList()) Destroy(identity.gameObject);
            connections.Clear();
            localConnection = null;
            active = false;
        }

        /// <summary>Each frame: a hooked SyncVar whose value changed since the last check calls its hook(old, new).</summary>
        internal static void CheckSyncVars()
        {
            foreach (NetworkIdentity identity in spawned.Values.ToList())
                if (identity != null)
                    foreach (NetworkBehaviour b in Behaviours(identity)) CheckSyncVars(b, true);
        }

        internal static void CheckSyncVars(NetworkBehaviour b, bool callHooks)
        {
            var fields = Hooks(b.GetType());
            if (!seen.TryGetValue(b, out object[] last)) callHooks = false;
            object[] now = fields.Select(f => f.field.GetValue(b)).ToArray();
            seen[b] = now;
            // Unlike Mirror, where a host calls the hook as soon as the server sets the SyncVar,
            // this stub calls it only when a check runs and finds a difference from the last
            // check. Two changes between checks call the hook once, with the first old value and
            // the last new one. A value that is set and then set back calls nothing.
            for (int i = 0; callHooks && i < fields.Length; i++)
                if (!Equals(last[i], now[i]) && !b.destroyed)
                    try { fields[i].hook.Invoke(b, new[] { last[i], now[i] }); }
                    catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
        }

        static (FieldInfo field, MethodInfo hook)[] Hooks(Type type)
        {
            if (hooks.TryGetValue(type, out var found)) return found;
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            var list = new List<(FieldInfo, MethodInfo)>();
            for (Type t = type; t != null; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(all))
                    if (f.GetCustomAttribute<SyncVarAttribute>()?.hook is string hookName)
                    {
                        MethodInfo m = null;
                        for (Type h = type; m == null && h != null; h = h.BaseType)
                            m = h.GetMethods(all).FirstOrDefault(x => x.Name == hookName && x.GetParameters().Length == 2);
                        list.Add((f, m));
                    }
            return hooks[type] = list.ToArray();
        }
    }
}

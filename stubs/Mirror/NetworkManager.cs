// Stand-in for Mirror's NetworkManager, NetworkRoomManager and NetworkRoomPlayer in host mode: the callbacks that
// the game overrides, called at their moments.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mirror
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton { get; internal set; }

        public GameObject playerPrefab;
        public bool isNetworkActive => NetworkServer.active || NetworkClient.active;

        /// <summary>The first manager keeps itself across scenes; a newcomer while one is kept destroys itself.</summary>
        public virtual void Awake()
        {
            if (singleton != null && singleton != this)
            {
                Destroy(gameObject);
                return;
            }
            singleton = this;
            // This stub always keeps the manager across scenes; Mirror does so only while the
            // manager's dontDestroyOnLoad setting is on, which it is by default.
            DontDestroyOnLoad(gameObject);
        }

        public void StartServer()
        {
            if (NetworkServer.active)
            {
                Debug.LogWarning("Server already started.");
                return;
            }
            NetworkServer.active = true;
            OnStartServer();
            NetworkServer.SpawnObjects();
        }

        public void StartHost()
        {
            NetworkServer.active = true;
            OnStartServer();
            OnStartHost();
            NetworkServer.SpawnObjects();
            NetworkClient.active = NetworkClient.isConnected = true;
            NetworkConnectionToClient conn = NetworkServer.Connect(true);
            OnServerConnect(conn);
            OnStartClient();
            OnClientConnect();
        }

        public void StopHost()
        {
            OnStopHost();
            StopClient();
            StopServer();
        }

        public void StopClient()
        {
            if (!NetworkClient.active) return;
            OnStopClient();
            NetworkClient.active = NetworkClient.isConnected = false;
            OnClientDisconnect();
        }

        public void StopServer()
        {
            if (!NetworkServer.active) return;
            OnStopServer();
            NetworkServer.Shutdown();
        }

        /// <summary>Loads the scene on the server and on the host's client, then spawns its network objects.</summary>
        public virtual void ServerChangeScene(string newSceneName)
        {
            OnServerChangeScene(newSceneName);
            // Here LoadScene is called directly; Mirror loads the scene with LoadSceneAsync and
            // sends each client a scene message.
            SceneManager.LoadScene(newSceneName);
        }

        /// <summary>After every scene load while networking runs.</summary>
        internal static void SceneLoaded(string sceneName)
        {
            if (singleton == null || !NetworkServer.active) return;
            NetworkServer.SpawnObjects();
            singleton.OnServerSceneChanged(sceneName);
            if (NetworkClient.active) singleton.OnClientSceneChanged();
        }

        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartHost() { }
        public virtual void OnStopHost() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }
        public virtual void OnServerConnect(NetworkConnectionToClient conn) { }
        public virtual void OnServerDisconnect(NetworkConnectionToClient conn) { }
        public virtual void OnServerChangeScene(string newSceneName) { }
        public virtual void OnServerSceneChanged(string sceneName) { }
        public virtual void OnClientSceneChanged() { }
        public virtual void OnClientDisconnect() { }

        /// <summary>The host's client asks for its player once connected.</summary>
        public virtual void OnClientConnect()
        {
            OnServerAddPlayer(NetworkServer.localConnection);
        }

        public virtual void OnServerAddPlayer(NetworkConnectionToClient conn)
        {
            NetworkServer.AddPlayerForConnection(conn, Instantiate(playerPrefab));
        }

        public virtual void OnGUI() { }
    }

    public class NetworkRoomManager : NetworkManager
    {
        public NetworkRoomPlayer roomPlayerPrefab;
        public string RoomScene;
        public string GameplayScene;
        public int minPlayers = 1;
        public List<NetworkRoomPlayer> roomSlots = new List<NetworkRoomPlayer>();
        public bool allPlayersReady { get; set; }

        public override void OnStartServer() => OnRoomStartServer();
        public override void OnStopServer()
        {
            roomSlots.Clear();
            allPlayersReady = false;
            OnRoomStopServer();
        }
        public override void OnStartHost() => OnRoomStartHost();
        public override void OnStopHost() => OnRoomStopHost();
        public override void OnStartClient() => OnRoomStartClient();
        public override void OnStopClient() => OnRoomStopClient();
        public override void OnServerConnect(NetworkConnectionToClient conn) => OnRoomServerConnect(conn);
        public override void OnServerDisconnect(NetworkConnectionToClient conn) => OnRoomServerDisconnect(conn);
        public override void OnClientDisconnect() => OnRoomClientDisconnect();

        public override void OnClientConnect()
        {
            OnRoomClientConnect();
            base.OnClientConnect();
        }

        /// <summary>In the room scene a joining connection gets a room player.</summary>
        public override void OnServerAddPlayer(NetworkConnectionToClient conn)
        {
            if (SceneManager.GetActiveScene().name != RoomScene)
            {
                // Mirror also disconnects a connection that arrives outside the room scene; this
                // stub leaves it connected, with no player.
                Debug.Log($"Not in the room scene: {conn} gets no player.");
                return;
            }
            allPlayersReady = false;
            GameObject roomPlayer = OnRoomServerCreateRoomPlayer(conn) ?? Instantiate(roomPlayerPrefab.gameObject);
            NetworkServer.AddPlayerForConnection(conn, roomPlayer);
            OnRoomServerAddPlayer(conn);
        }

        /// <summary>In the gameplay scene each slot's connection gets a game player.</summary>
        public override void OnServerSceneChanged(string sceneName)
        {
            if (sceneName == GameplayScene)
                foreach (NetworkRoomPlayer roomPlayer in roomSlots.ToList())
                {
                    NetworkConnectionToClient conn = roomPlayer.connectionToClient;
                    if (conn == null) continue;
                    GameObject gamePlayer = OnRoomServerCreateGamePlayer(conn, roomPlayer.gameObject) ?? Instantiate(playerPrefab);
                    if (OnRoomServerSceneLoadedForPlayer(conn, roomPlayer.gameObject, gamePlayer))
                        NetworkServer.ReplacePlayerForConnection(conn, gamePlayer);
                }
            OnRoomServerSceneChanged(sceneName);
        }

        public override void OnClientSceneChanged()
        {
            bool inRoom = SceneManager.GetActiveScene().name == RoomScene;
            foreach (NetworkRoomPlayer roomPlayer in roomSlots.ToList())
                if (inRoom) roomPlayer.OnClientEnterRoom();
                else roomPlayer.OnClientExitRoom();
            if (inRoom) OnRoomClientEnter();
            else OnRoomClientExit();
            OnRoomClientSceneChanged();
        }

        /// <summary>Every slot ready, with at least minPlayers, starts the game; otherwise the room is not ready.</summary>
        public virtual void ReadyStatusChanged()
        {
            bool wasReady = allPlayersReady;
            allPlayersReady = roomSlots.Count >= minPlayers && roomSlots.All(p => p != null && p.readyToBegin);
            if (allPlayersReady) OnRoomServerPlayersReady();
            else if (wasReady) OnRoomServerPlayersNotReady();
        }

        internal void RecalculateRoomPlayerIndices()
        {
            for (int i = 0; i < roomSlots.Count; i++)
            {
                roomSlots[i].index = i;
                NetworkServer.CheckSyncVars(roomSlots[i], true);
            }
        }

        public virtual void OnRoomServerPlayersReady() => ServerChangeScene(GameplayScene);
        public virtual void OnRoomServerPlayersNotReady() { }
        public virtual void OnRoomStartServer() { }
        public virtual void OnRoomStopServer() { }
        public virtual void OnRoomStartHost() { }
        public virtual void OnRoomStopHost() { }
        public virtual void OnRoomStartClient() { }
        public virtual void OnRoomStopClient() { }
        public virtual void OnRoomServerConnect(NetworkConnectionToClient conn) { }
        public virtual void OnRoomServerDisconnect(NetworkConnectionToClient conn) { }
        public virtual void OnRoomServerSceneChanged(string sceneName) { }
        public virtual GameObject OnRoomServerCreateRoomPlayer(NetworkConnectionToClient conn) => null;
        public virtual GameObject OnRoomServerCreateGamePlayer(NetworkConnectionToClient conn, GameObject roomPlayer) => null;
        public virtual void OnRoomServerAddPlayer(NetworkConnectionToClient conn) { }
        public virtual bool OnRoomServerSceneLoadedForPlayer(NetworkConnectionToClient conn, GameObject roomPlayer, GameObject gamePlayer) => true;
        public virtual void OnRoomClientEnter() { }
        public virtual void OnRoomClientExit() { }
        public virtual void OnRoomClientConnect() { }
        public virtual void OnRoomClientDisconnect() { }
        public virtual void OnRoomClientSceneChanged() { }
        public override void OnGUI() { }
    }

    public class NetworkRoomPlayer : NetworkBehaviour
    {
        [SyncVar(hook = nameof(ReadyStateChanged))]
        public bool readyToBegin;

        [SyncVar(hook = nameof(IndexChanged))]
        public int index;

        /// <summary>Joins the manager's slots and is kept across scenes; the indexes follow the slot order.</summary>
        public virtual void Start()
        {
            if (NetworkManager.singleton is NetworkRoomManager room)
            {
                DontDestroyOnLoad(gameObject);
                room.roomSlots.Add(this);
                room.RecalculateRoomPlayerIndices();
                room.OnRoomClientEnter();
            }
            OnClientEnterRoom();
        }

        public void CmdChangeReadyState(bool readyState)
        {
            readyToBegin = readyState;
            NetworkServer.CheckSyncVars(this, true);
            (NetworkManager.singleton as NetworkRoomManager)?.ReadyStatusChanged();
        }

        public virtual void IndexChanged(int oldIndex, int newIndex) { }
        public virtual void ReadyStateChanged(bool oldReadyState, bool newReadyState) { }
        public virtual void OnClientEnterRoom() { }
        public virtual void OnClientExitRoom() { }
        public virtual void OnGUI() { }
    }
}

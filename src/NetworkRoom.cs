/*
 * Extends Mirror's room manager so that lobby events drive the ListJoueur panel and the host can
 * send everyone to another scene. Most overrides only call the base behaviour, some adding a log
 * line. Scene changes and the all-ready event hide the player list, and a client disconnect
 * rebuilds it. When every player is ready, StopLeHost is shown. OnClickStopHost lets a host send
 * every connection to Scene_multi and stop hosting a second later, while other cases only load
 * that scene locally. TriggerGameOverForAll sends everyone to MenuMort, then destroys the server's
 * networked objects.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;

public class NetworkRoom : NetworkRoomManager
{
    /// <summary>
    /// The explicit cast gives null when no manager exists, and throws InvalidCastException if the
    /// active manager is another NetworkManager type.
    /// </summary>
    public new static NetworkRoom singleton
    {
        get { return (NetworkRoom)NetworkManager.singleton; }
    }
    [SerializeField] private ListJoueur listJoueur;

    /// <summary>
    /// Builds a new List from roomSlots on each call, so callers can change it without touching
    /// roomSlots; the player objects themselves are shared.
    /// </summary>
    public List<NetworkRoomPlayer> RoomPlayers
    {
        get { return roomSlots.ToList(); }
    }

    public override void OnRoomStartServer() { base.OnRoomStartServer(); }
    /// <summary>
    /// Shown by OnRoomServerPlayersReady and by nothing else in this class.
    /// </summary>
    [SerializeField] private GameObject StopLeHost;
    public override void OnRoomStopServer() { base.OnRoomStopServer(); }
    public override void OnRoomStartHost() { base.OnRoomStartHost(); }
    public override void OnRoomStopHost() { base.OnRoomStopHost(); }
    public override void OnRoomServerConnect(NetworkConnectionToClient conn) { base.OnRoomServerConnect(conn); }
    public override void OnRoomServerDisconnect(NetworkConnectionToClient conn)
    {
        base.OnRoomServerDisconnect(conn); 
        Debug.Log("OnRoomServerDisconnect appelé sur le serveur.");
    }
    public override void OnRoomServerSceneChanged(string sceneName) { base.OnRoomServerSceneChanged(sceneName); }
    public override GameObject OnRoomServerCreateRoomPlayer(NetworkConnectionToClient conn) { return base.OnRoomServerCreateRoomPlayer(conn); }
    public override GameObject OnRoomServerCreateGamePlayer(NetworkConnectionToClient conn, GameObject roomPlayer) { return base.OnRoomServerCreateGamePlayer(conn, roomPlayer); }
    public override void OnRoomServerAddPlayer(NetworkConnectionToClient conn) {
        base.OnRoomServerAddPlayer(conn);
        Debug.Log("OnRoomServerAddPlayer appelé sur le serveur.");
    }
    /// <summary>
    /// Hides the lobby list on every server scene change; unlike OnRoomClientDisconnect there is no
    /// null check, so listJoueur must be assigned.
    /// </summary>
    public override void OnServerChangeScene(string newSceneName) {
        base.OnServerChangeScene(newSceneName);
        listJoueur.Enleverjoueur();
    }
    public override void OnServerAddPlayer(NetworkConnectionToClient conn) { base.OnServerAddPlayer(conn);
        Debug.Log("OnServerAddPlayer appelé sur le serveur.");
    }
    public override bool OnRoomServerSceneLoadedForPlayer(NetworkConnectionToClient conn, GameObject roomPlayer, GameObject gamePlayer) { return base.OnRoomServerSceneLoadedForPlayer(conn, roomPlayer, gamePlayer); }

    /// <summary>
    /// After the base updates ready state, logs each occupied slot and reports an error if the slot
    /// owned by this process's local player is still not ready.
    /// </summary>
    public override void ReadyStatusChanged()
    {
        base.ReadyStatusChanged(); 
        Debug.Log("[SERVER] ReadyStatusChanged() called.");
        foreach (var player in roomSlots)
        {
            if (player != null)
            {
                Debug.Log($"[SERVER] Player {player.netId} ({player.index}) ready status: {player.readyToBegin}");
                if (player.isLocalPlayer && !player.readyToBegin)
                {
                    Debug.LogError("[SERVER ERROR] Host (Local Player) is not ready after ReadyStatusChanged! Check command handling.");
                }
            }
        }

        // allPlayersReady comes from the base class; this branch only logs.
        if (allPlayersReady)
        {
            Debug.Log("[SERVER] All players are ready. Starting game...");
        }
    }

    /// <summary>
    /// The list is hidden before the base handling runs, and StopLeHost is shown afterwards.
    /// </summary>
    public override void OnRoomServerPlayersReady() {
        listJoueur.Enleverjoueur();
        base.OnRoomServerPlayersReady(); 
        StopLeHost.SetActive(true);

    }
    /// <summary>
    /// Calls StartServer only when the base reports every player ready; otherwise does nothing.
    /// </summary>
    public void StartPerso()
    {
        if (allPlayersReady)
        {
            StartServer();
        }
    }
    public override void OnRoomServerPlayersNotReady() { base.OnRoomServerPlayersNotReady(); }
    public override void OnRoomClientEnter() { base.OnRoomClientEnter(); }
    public override void OnStartClient() { base.OnStartClient(); }
    public override void OnStopHost()
    {
        base.OnStopHost(); 

        // Nettoyage supplémentaire pour être sûr que tout est clean
        foreach (var netObj in NetworkServer.spawned.Values.ToList())
        {
            // The loop runs over a ToList snapshot because NetworkServer.Destroy removes entries
            // from NetworkServer.spawned, and changing the live dictionary during enumeration
            // would throw.
            if (netObj != null)
            {
                NetworkServer.Destroy(netObj.gameObject);
            }
        }
        Debug.Log("Nettoyage complet après arrêt du host.");
    }
    public override void OnRoomClientExit() { base.OnRoomClientExit(); }
    public override void OnRoomClientConnect()
    {
        base.OnRoomClientConnect(); 
        Debug.Log("OnRoomClientConnect appelé sur le client.");
    }
    public override void OnRoomClientDisconnect()
    {
        base.OnRoomClientDisconnect(); 
        Debug.Log("OnRoomClientDisconnect appelé sur le client.");

        // Rebuilds the list after a disconnect; Montrejoueur hides the panel itself when the room
        // is missing or empty.
        if (listJoueur != null)
        {
            listJoueur.Montrejoueur();
        }
    }
    public override void OnRoomStartClient() { base.OnRoomStartClient(); }
    public override void OnRoomStopClient() { base.OnRoomStopClient(); }
    public override void OnRoomClientSceneChanged() { base.OnRoomClientSceneChanged(); }
    public override void OnStartHost() {
        base.OnStartHost();
        Debug.Log("Host démarré.");
    }
    public override void OnStartServer() {
        base.OnStartServer(); 
        Debug.Log("Serveur démarré."); 
    }
    public override void OnGUI() { base.OnGUI(); }





    /// <summary>
    /// Sends a normal SceneMessage for Scene_multi on every server connection over the reliable
    /// channel, then schedules the host shutdown.
    /// </summary>
    [Server]
    public void KickAllPlayersToLobby()
    {
        // Parcours des connexions (pas des objets spawnés)
        foreach (NetworkConnectionToClient conn in NetworkServer.connections.Values)
        {
            // Envoyer le message de changement de scène
            conn.Send(new SceneMessage { sceneName = "Scene_multi", sceneOperation = SceneOperation.Normal }, Channels.Reliable);
        }

        // Après un petit délai pour laisser le temps à la scène de se charger,
        // on peut couper la connexion du host local (optionnel, selon ton gameplay)
        StartCoroutine(ShutdownAfterDelay());
    }
    /// <summary>
    /// One second gives clients time to receive and start the scene change before StopHost ends
    /// both server and client.
    /// </summary>
    private IEnumerator ShutdownAfterDelay()
    {
        yield return new WaitForSeconds(1f);

        // Pour le host : stop host (server + client)
        NetworkManager.singleton.StopHost();

        // Si tu es simple client, autre type d'appel, mais ici host seul
    }



/// <summary>
/// Host mode means server active plus a connected client; a server without a client, or a plain
/// client, takes the else branch and only loads Scene_multi locally.
/// </summary>
public void OnClickStopHost()
    {
        if (NetworkServer.active && NetworkClient.isConnected)
        {
            // Cas Host
            // 1) Kicker tous les joueurs
            KickAllPlayersToLobby();

            // 2) Nettoyer la scène localement
            CleanupScene();
        }
        else
        {
            // Simple client => retour menu
            SceneManager.LoadScene("Scene_multi");
        }
    }

    /// <summary>
    /// Matches Unity's "(Clone)" suffix on instantiated copies, so only spawned networked objects
    /// are destroyed, and only locally, not through NetworkServer.
    /// </summary>
    public void CleanupScene()
    {
        foreach (var go in FindObjectsOfType<GameObject>())
        {
            if (go.name.Contains("(Clone)") && go.GetComponent<NetworkIdentity>() != null)
            {
                Destroy(go);
            }
        }
    }
    /// <summary>
    /// Sends MenuMort to every connection with customHandling off, then starts the delayed server
    /// cleanup.
    /// </summary>
    [Server]
public void TriggerGameOverForAll()
    {
        // Envoyer la scène MenuMort à tous les clients connectés
        foreach (NetworkConnectionToClient conn in NetworkServer.connections.Values)
        {
            conn.Send(new SceneMessage { sceneName = "MenuMort", sceneOperation = SceneOperation.Normal, customHandling = false }, Channels.Reliable);
        }

        // Attendre un petit moment avant de nettoyer côté serveur, pour laisser le temps à la scène de charger
        StartCoroutine(CleanupAfterDelay());
    }

    /// <summary>
    /// After half a second, network-destroys every active object with a NetworkIdentity except the
    /// NetworkManager's own object; FindObjectsOfType skips inactive objects.
    /// </summary>
    private IEnumerator CleanupAfterDelay()
    {
        yield return new WaitForSeconds(0.5f); // Peut ajuster ce délai

        foreach (var go in FindObjectsOfType<GameObject>())
        {
            if ((go.GetComponent<NetworkIdentity>() != null) && (go != NetworkManager.singleton.gameObject))
            {
                NetworkServer.Destroy(go);
            }
        }
    }
    Dictionary<NetworkRoomPlayer, GameObject> playerRowDict = new Dictionary<NetworkRoomPlayer, GameObject>();
}

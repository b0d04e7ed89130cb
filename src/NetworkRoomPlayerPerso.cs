using Mirror;
using UnityEngine;
using UnityEngine.UI; // Ajoutez cette ligne pour accéder aux éléments UI

// Hérite de NetworkRoomPlayer
public class NetworkRoomPlayerPerso : NetworkRoomPlayer
{

    /// <summary>
    /// Shown when this object's player is not ready; its visibility is only ever set to the
    /// opposite of boutonpaspret's.
    /// </summary>
    [SerializeField]
    private GameObject boutonpret;

    [SerializeField]
    private GameObject boutonpaspret;

    [SerializeField]
    public Canvas canv;


    // --- Methods ---

    // Start is called before the first frame update
    void Start()
    {
        base.Start();
        // It's generally safer to initialize local player UI in OnStartLocalPlayer
        // as Start() can run before netId and isLocalPlayer are fully assigned.
    }

    // --- NetworkBehaviour Callbacks (Server and Client Callbacks for NetworkRoomPlayer) ---
    // These methods are automatically called by Mirror on the appropriate instances (server-side for Server callbacks, client-side for Client callbacks)

    public override void OnStartServer()
    {
        // On a host, OnStartClient runs after this and hides both buttons again, so
        // OnStartLocalPlayer settles which one stays visible.
        boutonpaspret.SetActive(false);
        boutonpret.SetActive(true);
        base.OnStartServer();
    }

    public override void OnStopServer()
    {
        boutonpaspret.SetActive(false);
        boutonpret.SetActive(false);
        base.OnStopServer();
    }

    public int i;
    public override void OnStartClient()
    {
        base.OnStartClient(); 
        // Every client copy starts with both buttons hidden; only the local player's object shows
        // one, in OnStartLocalPlayer and ReadyStateChanged.
        boutonpret.SetActive(false);
        boutonpaspret.SetActive(false);
        Debug.Log("NetworkRoomPlayerPerso.OnStartClient appelé.");
        // Scene-wide search, repeated on every call.
        ListJoueur listjoueur = FindObjectOfType<ListJoueur>();
        if(boutonpaspret == null)
        {
            listjoueur.Enleverjoueur();
        }
        else
        {
            if (listjoueur != null)
            {
                listjoueur.Montrejoueur();
                Debug.Log("Montrejoueur appelé depuis NetworkRoomPlayerPerso.OnStartClient");
            }
        }

    }

   
    // Called when the client enters the room
    public override void OnClientEnterRoom()
    {
        base.OnClientEnterRoom();
        Debug.Log("NetworkRoomPlayerPerso.OnClientEnterRoom appelé.");
        ListJoueur listjoueur = FindObjectOfType<ListJoueur>();
        if (boutonpaspret == null)
        {
            listjoueur.Enleverjoueur();
        }
        else
        {
            if (listjoueur != null)
            {
                listjoueur.Montrejoueur();
                Debug.Log("Montrejoueur appelé depuis NetworkRoomPlayerPerso.OnClientEnterRoom");
            }
        }

    }
    public override void OnStopClient()
    {
        base.OnStopClient();
    }



    public override void OnStartLocalPlayer()
    {
        
        base.OnStartLocalPlayer();
         // Exactly one button is visible: ready while not yet ready, not-ready once ready.
         boutonpret.SetActive(readyToBegin == false);
        boutonpaspret.SetActive(readyToBegin == true);
        if (canv != null && isLocalPlayer)
        {
            Debug.Log(index + " index mon gatT");
            // A lower room index draws on top: index 0 gives 20000 and index 3 gives 19997. The
            // order stays positive while the index is under 20000.
            canv.sortingOrder =20000-index;
        }
        else if (canv != null)
        {
            canv.sortingOrder = 0;
        }
        ListJoueur listjoueur = FindObjectOfType<ListJoueur>();
        if (boutonpaspret == null)
        {
            listjoueur.Enleverjoueur();
        }
        else
        {
            Debug.Log($"[DEBUG] OnStartLocalPlayer() called on {gameObject.name} (NetId: {netId}). This is the local player!");

            if (isLocalPlayer)
            {
                boutonpret.SetActive(readyToBegin == false);
                boutonpaspret.SetActive(readyToBegin == true);
            }
            Debug.Log($"[DEBUG] Initialized local player UI buttons. Pret: {!readyToBegin}, PasPret: {readyToBegin}");
            if (listjoueur != null)
            {
                listjoueur.Montrejoueur();
            }
        }
    }

    public override void OnStopLocalPlayer()
    {
        base.OnStopLocalPlayer();
        // Losing local status hides both buttons, the same state other players' copies have.
        boutonpret.SetActive(false);
        boutonpaspret.SetActive(false);
    }

    public override void OnStartAuthority()
    {
        base.OnStartAuthority();
    }

    public override void OnStopAuthority()
    {
        base.OnStopAuthority();
    }

    // Called when the client exits the room
    public override void OnClientExitRoom()
    {
        // Leaving the room hides both buttons; only OnStartLocalPlayer or ReadyStateChanged shows
        // one again.
        boutonpaspret.SetActive(false);
        boutonpret.SetActive(false);
        base.OnClientExitRoom();
    }

    // SyncVar hook: Called on the server and all clients when the Index changes
    public override void IndexChanged(int oldIndex, int newIndex)
    {
        base.IndexChanged(oldIndex, newIndex);
    }

    // SyncVar hook: Called on the server and all clients when the ReadyState changes
    public override void ReadyStateChanged(bool oldReadyState, bool newReadyState)
    {
        base.ReadyStateChanged(oldReadyState, newReadyState);
        Debug.Log($"[DEBUG] ReadyStateChanged() called for {gameObject.name} (NetId: {netId}). Old: {oldReadyState}, New: {newReadyState}. IsLocalPlayer: {isLocalPlayer}");
        // Only the owning client's buttons follow the ready state; on other copies they stay
        // hidden. The player list is refreshed on every copy.
        if (isLocalPlayer)
        {


            boutonpaspret.SetActive(newReadyState);
            boutonpret.SetActive(!newReadyState);

            Debug.Log($"[DEBUG] Updated local UI buttons for {gameObject.name}. Pret: {!newReadyState}, PasPret: {newReadyState}");
        }
        ListJoueur listjoueur = FindObjectOfType<ListJoueur>();
        if (boutonpaspret == null)
        {
            listjoueur.Enleverjoueur();
        }
        else
        {
            if (listjoueur != null)
            {
                listjoueur.Montrejoueur();
            }
        }
    }


    public override void OnGUI()
    {
        base.OnGUI();

    }

    // Functions for button clicks (These must be local to the player's object)
    public void OnClickReady()
    {
        Debug.Log($"[DEBUG] OnClickReady() called on GameObject: {gameObject.name}, NetId: {netId}.");
        // Commands go only from the owning client; a click reaching another player's copy is
        // logged and ignored.
        if (isLocalPlayer)
        {
            CmdChangeReadyState(true);
            Debug.Log($"[DEBUG] CmdChangeReadyState(true) SENT by local player {gameObject.name}.");
        }
        else
        {
            Debug.LogWarning($"[WARNING] OnClickReady() called but not a local player! GameObject: {gameObject.name}");
        }
    }

    public void OnClickNotReady()
    {
        Debug.Log($"[DEBUG] OnClickNotReady() called on GameObject: {gameObject.name}, NetId: {netId}.");
        if (isLocalPlayer)
        {
            CmdChangeReadyState(false);
            Debug.Log($"[DEBUG] CmdChangeReadyState(false) SENT by local player {gameObject.name}.");
        }
        else
        {
            Debug.LogWarning($"[WARNING] OnClickNotReady() called but not a local player! GameObject: {gameObject.name}");
        }
    }
}

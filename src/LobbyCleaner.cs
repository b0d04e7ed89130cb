using UnityEngine;
using UnityEngine.SceneManagement;
using Mirror;

public class LobbyCleaner : MonoBehaviour
{
    /// <summary>
    /// Runs when the lobby scene loads. Networking is stopped first, then leftover network objects
    /// and persistent roots are removed, so no earlier session's objects remain.
    /// </summary>
    void Start()
    {
        Debug.Log("[LobbyCleaner] Nettoyage au retour dans la scène de lobby.");

        // Stoppe tout networking actif
        if (NetworkManager.singleton != null && NetworkManager.singleton.isNetworkActive)
        {
            // The client is stopped before the host. Destroy is deferred to the end of the frame,
            // so the singleton is still reachable below.
            NetworkManager.singleton.StopClient();
            NetworkManager.singleton.StopHost();

            // Détruit aussi le NetworkManager lui-même (si utile)
            Destroy(NetworkManager.singleton.gameObject);
        }

        // Détruit tous les objets réseau restants
        foreach (var netObj in FindObjectsOfType<NetworkIdentity>())
        {
            Destroy(netObj.gameObject);
        }

        // Supprime les objets DontDestroyOnLoad s'ils persistent
        // La scène DontDestroyOnLoad ne se trouve pas par son nom : on la prend d'un objet qu'on y place
        GameObject marqueur = new GameObject("Marqueur");
        DontDestroyOnLoad(marqueur);
        foreach (var go in marqueur.scene.GetRootGameObjects())
        {
            Destroy(go);
        }
    }
}

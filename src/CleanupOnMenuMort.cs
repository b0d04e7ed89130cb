using UnityEngine;
using Mirror;

public class CleanupOnMenuMort : MonoBehaviour
{
    void Start()
    {
        // Supprime les objets réseau dupliqués
        NetworkIdentity[] allIdentities = FindObjectsOfType<NetworkIdentity>();
        // Every object carrying a NetworkIdentity is destroyed, whichever scene placed it.
        foreach (var id in allIdentities)
        {
            Destroy(id.gameObject);
        }

        // Supprime le NetworkManager si rechargé
        NetworkManager nm = FindObjectOfType<NetworkManager>();
        if (nm != null)
        {
            Destroy(nm.gameObject);
        }
    }
}

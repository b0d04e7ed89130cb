/*
 * Builds and shows a panel listing the room's players, with one row per occupied room slot holding
 * a display name and a ready or not-ready icon. The panel and the row template are hidden at
 * startup. Montrejoueur rebuilds every row from NetworkRoom.singleton.roomSlots each time it is
 * called, and Enleverjoueur just hides the panel. NetworkRoom calls Montrejoueur when a client
 * disconnects, and calls Enleverjoueur on a server scene change or when all players are ready.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Mirror;

public class ListJoueur : MonoBehaviour
{
    /// <summary>
    /// Sprites put into each row's second Image, chosen by that player's readyToBegin flag.
    /// </summary>
    [SerializeField] private Sprite Ready;
    [SerializeField] private Sprite NotReady;
    [SerializeField] public GameObject quetePanel;
    /// <summary>
    /// Inactive template cloned once per player; only the clones are switched on.
    /// </summary>
    [SerializeField] private GameObject queteEntryPrefab;
    private void Awake()
    {
        if (queteEntryPrefab != null)
        {
            queteEntryPrefab.SetActive(false);
        }
        if (quetePanel != null)
        {
            quetePanel.SetActive(false);
        }
    }
    /// <summary>
    /// Repeats the hiding done in Awake but without null checks, so both references must be
    /// assigned or this throws.
    /// </summary>
    private void Start()
    {
        queteEntryPrefab.SetActive(false);
        quetePanel.SetActive(false);
    }
    public void Montrejoueur()
    {
        Debug.Log("Montrejoueur() appelé. Rafraîchissement de la liste des joueurs.");

        // Old rows are removed first so repeated calls don't stack duplicates; Destroy only takes
        // effect at the end of the frame, so old rows still exist while new ones are added.
        foreach (Transform child in quetePanel.transform)
        {
            Destroy(child.gameObject);
        }


        // NetworkRoom.singleton casts NetworkManager.singleton, so this is null when no manager
        // exists yet.
        if (NetworkRoom.singleton == null)
        {
            Debug.LogWarning("NetworkRoom.singleton n'est pas prêt. Impossible d'afficher les joueurs.");
            quetePanel.SetActive(false);
            return;
        }

        if (NetworkRoom.singleton.roomSlots.Count == 0)
        {
            Debug.Log("Aucun joueur dans roomSlots. Panel vide.");
            quetePanel.SetActive(false);
            return;
        }

        // index counts only non-null slots, so names follow occupied slots in order: with slots
        // [A, null, B], B gets the second name.
        int index = 0;
        foreach (NetworkRoomPlayer player in NetworkRoom.singleton.roomSlots)
        {
            if (player == null)
            {
                Debug.LogWarning("Un slot de joueur est null dans roomSlots.");
                continue;
            }
            Debug.Log($"Traitement du joueur {index}: Network ID {player.netId}, Ready: {player.readyToBegin}");
            GameObject entry = Instantiate(queteEntryPrefab, quetePanel.transform);
            entry.SetActive(true); // enable l'objet instantié

            TextMeshProUGUI[] texts = entry.GetComponentsInChildren<TextMeshProUGUI>();
            Image[] images = entry.GetComponentsInChildren<Image>();

            // texts[0] is the first TextMeshProUGUI under the entry. Indexes 0 to 3 get fixed
            // names, and higher indexes get "Player {index + 1}", so index 4 shows Player 5.
            if (texts.Length >= 1)
            {
                // Nom
                if (index == 0)
                {
                    texts[0].text = $"Jökrit";
                }
                else if
                        (index == 1)
                {
                    texts[0].text = $"Fulibul";
                }
                else if
                       (index == 2)
                {
                    texts[0].text = $"Bastour";
                }
                else if
                       (index == 3)
                {
                    texts[0].text = $"Patrako";
                }
                else
                {
                    texts[0].text = $"Player {index + 1}";
                }

                // Taille de police augmentée pour le nom
                texts[0].fontSize = 56;



                texts[0].color = Color.black;

                RectTransform rect = texts[0].GetComponent<RectTransform>();
                // Only the width is forced to 850; the template's height is kept.
                rect.sizeDelta = new Vector2(850, rect.sizeDelta.y);
            }
            else
            {
                Debug.LogWarning("TextMeshProUGUI manquant sur l'entrée de joueur.");
            }

            // Image Ready/NotReady
            if (images.Length > 1)
            {
                // Needs at least two Image components; GetComponentsInChildren includes the
                // entry's own Image if it has one, which then counts as index 0.
                images[1].sprite = player.readyToBegin ? Ready : NotReady;
                Debug.Log($"Image du statut Ready pour Player {index + 1} : {(player.readyToBegin ? "Ready" : "NotReady")}");

            }
            else
            {
                Debug.LogWarning("Image pour le statut Ready (index 1) manquante sur l'entrée de joueur.");
            }

            index++;
        }

        // Also reached when every slot was null and no row was built, leaving an empty panel
        // shown.
        quetePanel.SetActive(true);
        Debug.Log("Montrejoueur() terminé. Panel activé.");
    }

    public void Enleverjoueur()
    {
        Debug.Log("Enleverjoueur() appelé. Panel désactivé.");
        quetePanel.SetActive(false);
    }
}

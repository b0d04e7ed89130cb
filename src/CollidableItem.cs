using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]

public class CollidableItem : MonoBehaviour
{
    Collider2D z_Collider;
    [SerializeField]
    ContactFilter2D z_Filter;

    /// <summary>
    /// Capacity 1; OverlapCollider refills it each frame and only the first entry is used.
    /// </summary>
    readonly List<Collider2D> z_CollidedObjects = new(1);
    public GameObject pressE;
    PlayerQuest lejoueur;
    [SerializeField]
    string nomobjet;


    PlayerInventory playerInventory;



    // Start is called before the first frame update
    protected virtual void Start()
    {
        z_Collider = GetComponent<Collider2D>();
        if (pressE != null)
        {
            pressE.SetActive(false);
        }
        // Trouver le joueur au démarrage
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        // InteractionItem replaces it with the inventory of the object that touches the item.
        if (player != null)
        {
            playerInventory = player.GetComponent<PlayerInventory>();
        }
    }

    // Update is called once per frame
    protected virtual void Update()
    {
        // Polled every frame rather than using trigger callbacks; z_Filter decides which colliders
        // count.
        z_Collider.OverlapCollider(z_Filter, z_CollidedObjects);

        if (z_CollidedObjects.Count > 0)
        {
            OnCollided(z_CollidedObjects[0].gameObject);
        }
        else
        {
            OnNotCollided();
        }
    }


    protected virtual void OnCollided(GameObject collidedObject)
    {

        // Ajoutez votre logique ici, par exemple, détruire le loot
        if (pressE != null)
        {
            pressE.SetActive(true);
        }
        // GetKeyDown is true for one frame only, so one press picks the item up once.
        if (Input.GetKeyDown(KeyCode.E))
        {
            InteractionItem(collidedObject);  // Passe le GameObject en tant que paramètre
        }

    }

    public void SetInteractablePlayer(PlayerQuest player)
    {
        lejoueur = player;
    }

    protected virtual void OnNotCollided()
    {
        if (pressE != null)
        {
            pressE.SetActive(false);
        }
    }

    /// <summary>
    /// Order matters: inventory, then the quest through the Pick_gold on this same object, then
    /// Destroy, which takes effect at frame end so the earlier calls complete.
    /// </summary>
    public void InteractionItem(GameObject collidedObject)
    {

        // Code dans lequel objet est détruit pour le quete coin 

        playerInventory = collidedObject.GetComponent<PlayerInventory>();
        if (playerInventory != null)
        {
            // Ajouter l'objet à l'inventaire
            playerInventory.AddItem(1);
        }
        //pick_gold c'est le code attacher ou cette objet
        GetComponent<Pick_gold>().QuestCoin(nomobjet);

        // Détruire l'objet dans la scène
        Destroy(this.gameObject);

    }
}

/*
 * Picks up tagged items the player touches and hands them to the scene's inventory.
 */
using UnityEngine;

public class PlayerItemCollector : MonoBehaviour
{
    private InventoryController inventoryController;

    private void Start()
    {
        inventoryController = FindObjectOfType<InventoryController>();
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Item") && collision.GetComponent<Item>() != null)
        {
            // The world object is destroyed only if AddItem accepts it, so a refused item stays in
            // the scene.
            if (inventoryController.AddItem(collision.gameObject))
            {
                Destroy(collision.gameObject);
            }
        }
    }
}

using UnityEngine;

/// <summary>
/// Puts picked items into the first empty Slot of the inventory panel.
/// </summary>
public class InventoryController : MonoBehaviour
{
    public GameObject inventoryPanel;

    // Renvoie false quand tous les slots sont pris : l'objet reste dans la scène
    public bool AddItem(GameObject item)
    {
        foreach (Transform slotTransform in inventoryPanel.transform)
        {
            Slot slot = slotTransform.GetComponent<Slot>();
            if (slot != null && slot.currentItem == null)
            {
                GameObject newItem = Instantiate(item, slotTransform);
                newItem.transform.localPosition = Vector3.zero;
                slot.currentItem = newItem;
                return true;
            }
        }
        Debug.Log("Inventaire plein !");
        return false;
    }
}

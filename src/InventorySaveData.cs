/*
 * Serializable pair of an item ID and its inventory slot index.
 */
using UnityEngine;

[System.Serializable]
public class InventorySaveData : MonoBehaviour
{
    public int itemID;
    public int slotIndex;
}

/*
 * Numbers the item prefabs listed in the Inspector and lets other code fetch a prefab's GameObject
 * by that number.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemDictionary : MonoBehaviour
{
    public List<Item> itemPrefabs;
    private Dictionary<int, GameObject> itemDictionary;
    private void Awake()
    {
        itemDictionary = new Dictionary<int, GameObject>();

        for (int i = 0; i < itemPrefabs.Count; i++)
        {
            if (itemPrefabs != null)
            {
                // IDs follow list order starting at 1, so the third prefab gets ID 3, replacing
                // any ID already set on the prefab.
                itemPrefabs[i].ID = i + 1;
                
            }
            
        }
     
        foreach (var item in itemPrefabs)
        {
            itemDictionary[item.ID] = item.gameObject;
        }
    }

    /// <summary>
    /// An unknown ID gives null, because TryGetValue leaves the out value at its default.
    /// </summary>
    public GameObject GetItemPrefab(int itemID)
    {
        itemDictionary.TryGetValue(itemID, out GameObject prefab);
        return prefab;
    }
}

/*
 * Keeps a running item total; AddItem adds any value, including negative ones, then logs the new
 * total.
 */
using UnityEngine;

public class PlayerInventory : MonoBehaviour
{
    public int itemCount = 0;

    public void AddItem(int value)
    {
        itemCount += value;
        Debug.Log("Objet ramassé ! Total : " + itemCount);
    }
}

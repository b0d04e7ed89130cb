/*
 * Inventory slot component referencing the item object it holds.
 */
using UnityEngine;

public class Slot : MonoBehaviour
{
    public GameObject currentItem;
}

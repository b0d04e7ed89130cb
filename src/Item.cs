/*
 * Component holding the numeric ID that identifies an item type.
 */
using UnityEngine;

public class Item : MonoBehaviour
{
    public int ID;
}

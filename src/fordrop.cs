/*
 * Implements Area by moving a dropped card's Asset onto this object's position and logging the
 * drop.
 */
using UnityEngine;

public class fordrop : MonoBehaviour, Area
{
    public void OnCardDrop(Asset asset)
    {
        asset.transform.position = this.transform.position;
        Debug.Log("card is here");
    }
}

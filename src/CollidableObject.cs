using UnityEngine;

/// <summary>
/// A chest: CollidableItem shows its "press E" prompt, and ouver() opens it.
/// </summary>
public class CollidableObject : CollidableItem
{
    [SerializeField]
    private Sprite coffreOuvert;

    // Appelé par InteractableObject quand le joueur appuie sur E
    public void ouver()
    {
        GetComponent<SpriteRenderer>().sprite = coffreOuvert;
        Debug.Log("Coffre ouvert !");
    }
}

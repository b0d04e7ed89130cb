using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the names of the quest objects that the player has collected.
/// </summary>
public class PlayerQuest : MonoBehaviour
{
    public HashSet<string> recuperes = new HashSet<string>();

    // Appelé par Pick_gold quand un objet de quête est ramassé
    public void OnRecuperee(string nom)
    {
        recuperes.Add(nom);
        Debug.Log("Quête : " + nom + " récupéré !");
    }
}

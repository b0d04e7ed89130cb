using UnityEngine;

public class Pick_gold : CollidableItem
{
 
    private PlayerQuest playerquest;

    void Start()
    {
      GameObject playerGameObject_ = GameObject.FindGameObjectWithTag("Player");

        if (playerGameObject_ != null)
        {
            //Pour avoir tous sur player
            playerquest = playerGameObject_.GetComponent<PlayerQuest>();
        }
    }

    private void Update()
    {
        // Looked up every frame so the reference follows whichever object carries the Player tag.
        GameObject playerGameObject_ = GameObject.FindGameObjectWithTag("Player");

        if (playerGameObject_ != null)
        {
            //Pour re-get au cas où player change de place (supprimable je crois)
            playerquest = playerGameObject_.GetComponent<PlayerQuest>();
        }
    }

    // c'est appelé dans CollidableItem.Cs  dans InteractionItem()
    public void QuestCoin(string nom)
    {
        //c'est pour chager le bool d'une quête (coin)
        playerquest.OnRecuperee(nom);
        // Removes only this component; InteractionItem destroys the whole GameObject right after.
        Destroy(this);
    }
}

using UnityEngine;

public class InteractableObject : CollidableObject
{
    bool z_Interacted = false;
    CollidableObject chest;



    // Start is called before the first frame update
    protected override void Start()
    {
        base.Start();
        //variables for coliders 
        chest = GetComponent<CollidableObject>();

    }
    //when press interact key 
    protected override void OnCollided(GameObject collidedObject)
    {
        if (pressE != null)
        {
            pressE.SetActive(true);
        }
        // GetKey repeats every frame the key is held; the flag in OnInteract limits the opening to
        // once.
        if (Input.GetKey(KeyCode.E))
        {
            OnInteract();
        }
    }

    protected virtual void OnInteract()
    {
        if (z_Interacted == false)
        {
            z_Interacted = true;
            chest.ouver();
        }
    }

    
}

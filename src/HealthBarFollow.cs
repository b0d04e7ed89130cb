using UnityEngine;

/// <summary>
/// Keeps a world-space bar above its target and turns it to face the camera.
/// </summary>
public class HealthBarFollow : MonoBehaviour
{
    public Transform target;              // l'ennemi
    public Vector3 offset = new Vector3(0, 2, 0); // hauteur au-dessus de l'ennemi

    private Camera mainCam;

    void Start()
    {
        mainCam = Camera.main;
    }

    void LateUpdate()
    {
        if (mainCam != null && target != null)
        {
            // Toujours au-dessus de l'ennemi dans le monde
            transform.position = target.position + offset;

            // Regarde la caméra
            Vector3 direction = transform.position - mainCam.transform.position;
            // Removing the vertical part keeps the bar upright however high the camera sits.
            direction.y = 0; // garde la barre droite verticalement
            // A zero direction (camera directly above) leaves LookRotation with no usable forward.
            transform.rotation = Quaternion.LookRotation(direction);
        }
    }
}

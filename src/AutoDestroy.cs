/*
 * Destroys its own GameObject lifetime seconds after it starts, one second by default.
 */
using UnityEngine;

public class AutoDestroy : MonoBehaviour
{
    public float lifetime = 1f;
    private void Start()
    {
        Destroy(gameObject, lifetime);
    }
}

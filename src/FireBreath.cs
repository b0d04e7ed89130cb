/*
 * Damage hazard that removes itself after lifetime seconds. On the server, the first Player-tagged
 * collider to enter takes damage from this object's position, and the hazard is then
 * network-destroyed even if that player has no HealthSystem1.
 */
using UnityEngine;
using Mirror;

public class FireBreath : NetworkBehaviour
{
    [SerializeField] private float damage = 40f;
    [SerializeField] private float lifetime = 3f;

    void Start()
    {
        Destroy(gameObject, lifetime);
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // Clients ignore the trigger, so damage is applied once, by the server.
        if (!isServer) return;

        if (other.CompareTag("Player"))
        {
            if (other.TryGetComponent<HealthSystem1>(out var health))
            {
                Vector2 fireSource = transform.position; // Ou position relative si vous voulez
                health.TakeDamageServer(damage, fireSource);
            }
            NetworkServer.Destroy(gameObject);
        }
    }
}

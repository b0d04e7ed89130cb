/*
 * Networked enemy whose health lives on the server and is synced to clients, where a hook
 * refreshes the health bar. The server fills health on start. TakeDamage lowers health and plays a
 * hit animation on clients through an RPC. When health reaches zero, Die gives xpgagne experience
 * to the killer and destroys the object everywhere. Server and clients run a coroutine that, after
 * one second, sets the nearest object tagged Player as the pathfinding target, and Update starts
 * that coroutine again each frame. Subclasses set isBoss to also push health to the boss bar.
 */
using TMPro;
using UnityEngine;
using Pathfinding;
using Mirror;
using System.Collections;


[RequireComponent(typeof(Rigidbody2D))]
public class BaseEnemy : NetworkBehaviour
{
    [SerializeField] public float maxHealth = 100f;
    /// <summary>
    /// As a SyncVar, its value is sent from the server to clients, and each change runs
    /// OnHealthChanged there.
    /// </summary>
    [SerializeField] [SyncVar(hook = nameof(OnHealthChanged))] public float currentHealth;
    [SerializeField] protected int experienceReward = 10;
    /// <summary>
    /// Multiplier applied to every hit in TakeDamage: with 1 damage passes unchanged, and with 0.5
    /// a hit of 20 removes 10.
    /// </summary>
    [SerializeField] protected float dommagereduit = 1f;
    /// <summary>
    /// Amount passed to the killer's ExperienceSystem in Die.
    /// </summary>
    [SerializeField] protected float xpgagne = 100f;

    protected Rigidbody2D rb;
    protected AIDestinationSetter destinationSetter;
    private HealthBar healthBar;
    protected bool isBoss = false;
    protected Transform player;
    // Called on the server when the enemy is spawned
    public override void OnStartServer()
    {
        base.OnStartServer();

        rb = GetComponent<Rigidbody2D>();
        destinationSetter = GetComponent<AIDestinationSetter>();

        // Initialize SyncVar on server (this syncs to clients automatically)
        currentHealth = maxHealth;

        // Setup health bar
        healthBar = GetComponentInChildren<HealthBar>();
        if (healthBar != null)
        {
            healthBar.SetHealth(currentHealth, maxHealth);
        }

        // Find player with a delay
        StartCoroutine(FindPlayerAfterDelay());
    }

    // This hook runs on all clients when SyncVar changes
    void OnHealthChanged(float oldHealth, float newHealth)
    {
        if (healthBar != null)
        {
            healthBar.SetHealth(newHealth, maxHealth);
        }
    }
    public virtual void Update()
    {
        StartCoroutine(FindPlayerAfterDelay());
    }
    public override void OnStartClient()
    {
        base.OnStartClient();

        destinationSetter = GetComponent<AIDestinationSetter>();

        StartCoroutine(FindPlayerAfterDelay());
        healthBar = GetComponentInChildren<HealthBar>();
    }

    // Coroutine to find the player after a short delay to ensure all objects are initialized
    IEnumerator FindPlayerAfterDelay()
    {
        yield return new WaitForSeconds(1f);

        GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
        // Starting at infinity makes the first player the first candidate. With players at 3 and 5
        // units, the one at 3 wins. Because the test is strict, a tie keeps the player found
        // first.
        float nearestDistance = Mathf.Infinity;
        Transform nearestPlayer = null;

        foreach (GameObject p in players)
        {
            float distance = Vector2.Distance(transform.position, p.transform.position);
            if (distance < nearestDistance)
            {
                nearestDistance = distance;
                nearestPlayer = p.transform;
            }
        }

        // With no tagged players, nearestPlayer stays null and the current target is left as it
        // was.
        if (nearestPlayer != null)
        {
            player = nearestPlayer;
            destinationSetter.target = nearestPlayer;
            Debug.Log(gameObject.name + ": Now chasing " + nearestPlayer.name);
        }
        else
        {
            Debug.LogWarning(gameObject.name + ": No player found after delay!");
        }
    }

    // Called only on the server when enemy takes damage
    [Server]
    public virtual void TakeDamage(int damage, GameObject killerPlayer)
    {
        // A dead enemy waiting for its destruction takes no more hits, so it dies once.
        if (currentHealth <= 0f) return;
        // Health can go below zero here. Example: 100 health, damage 30 and multiplier 1 leave 70,
        // and a later hit of 80 leaves -10, which still counts as dead.
        currentHealth -= (damage * dommagereduit);
        // Only bosses send current and max health to every client's boss bar, once per hit.
        if (isBoss) RpcUpdateBossUI(currentHealth, maxHealth);

        RpcPlayHitAnimation();

        if (currentHealth <= 0f)
            Die(killerPlayer);
    }
    [ClientRpc]
    void RpcPlayHitAnimation()
    {
        var animController = GetComponent<EnemyAnimatorController>();
        animController?.PlayHit();
    }

    // Called only on the server when enemy dies
    [Server]
    protected virtual void Die(GameObject killerPlayer)
    {
        Debug.Log("Enemy died");
        // With no killer, no experience is given but the enemy is still destroyed.
        if (killerPlayer != null)
        {
            Debug.Log($"[Server] Giving experience to player: {killerPlayer.name} (NetId: {killerPlayer.GetComponent<NetworkIdentity>().netId})");
            ExperienceSystem xp = killerPlayer.GetComponent<ExperienceSystem>();
            if (xp != null)
            {
                xp.GainExperience(xpgagne);
            }
            else
            {
                Debug.LogWarning($"[Server] Killer player {killerPlayer.name} does not have an ExperienceSystem component.");
            }
        }
        else
        {
            Debug.LogWarning("[Server] No killer player provided or found.");
        }
        // NetworkServer.Destroy removes the object on the server and on every client.
        NetworkServer.Destroy(gameObject);
    }

    void OnDisable()
    {
        // Only the server resets the velocity, because rb is only fetched in OnStartServer.
        if (!NetworkServer.active) return;
        if (rb != null)
        {
            rb.velocity = Vector2.zero;
        }
    }

    [ClientRpc]
    void RpcUpdateBossUI(float current, float max)
    {
        // The null-conditional skips clients whose scene has no BossHealthUI instance.
        BossHealthUI.Instance?.SetHealth(current, max);
        BossHealthUI.Instance?.Show();
    }
}

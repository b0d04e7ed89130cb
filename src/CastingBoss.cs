/*
 * Server-driven boss built on BaseEnemy. After a short start delay, each Update does a melee
 * thrust if the player is within thrustRange and the thrust cooldown has passed; otherwise it
 * casts a spell once spellCastInterval has elapsed. A separate looping coroutine also casts on its
 * own timer. At half health it shortens that timer and gives a temporary speed boost, and at a
 * quarter health it adds three more casts per tick. A cast spawns a short-lived projectile at a
 * random spawn point and, a second later, a networked minion there. Clients get animation, sound
 * and effects through ClientRpc calls, while damage, spawning and movement locks run on the
 * server.
 */
using UnityEngine;
using System.Collections;
using Mirror;
using Pathfinding;

public class CastingBoss : BaseEnemy
{
    [SerializeField] private GameObject[] minionPrefabs;
    [SerializeField] private Transform[] spawnPoints;
    [SerializeField] private GameObject spellProjectilePrefab;
    [SerializeField] private GameObject enragedEffect;
    [SerializeField] private AudioClip spawnSound; // Son spécifique pour l'apparition
    [SerializeField] private AudioClip castSound;  // Son spécifique pour le lancement de sort
    [SerializeField] private GameObject spawnEffect; // Effet visuel pour l'apparition des minions
    
    [SerializeField] private AudioClip dashSound; // Son pour le dash
    
    [SerializeField] private float spellCastInterval = 6f;
    [SerializeField] private float thrustCooldown = 2.5f;
    [SerializeField] private float spawnInterval = 10f;
    [SerializeField] private float enragedSpawnInterval = 5f;
    [SerializeField] private float enragedSpeedBoost = 2f;
    [SerializeField] private float speedBoostDuration = 2f;
    [SerializeField] private float thrustRange = 2f;
    [SerializeField] private float thrustDamage = 30f;
    [SerializeField] private float knockbackForce = 4f;

    private float lastSpellTime;
    private float lastThrustTime;
    private float currentSpawnInterval;
    private bool isEnraged = false;
    private bool readyToAct = false;
    private AIPath aiPath;
    private EnemyAnimatorController animator;

    public override void OnStartServer()
    {
        // The flag is set before base.OnStartServer runs, so the base startup already sees this
        // enemy as a boss.
        isBoss = true;
        base.OnStartServer();
        // Starts at the normal interval; EnterEnragedState later replaces it with
        // enragedSpawnInterval.
        currentSpawnInterval = spawnInterval;
        StartCoroutine(EnableBehavior());
        StartCoroutine(MinionSpawner());
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        // These lookups happen only where a client runs, so a dedicated server keeps aiPath and
        // animator null, and every canMove and maxSpeed step below is skipped by its null check.
        aiPath = GetComponent<AIPath>();
        animator = GetComponent<EnemyAnimatorController>();
    }

    IEnumerator EnableBehavior()
    {
        yield return new WaitForSeconds(0.5f);
        readyToAct = true;
    }

    public override void Update()
    {
        base.Update();

        // lastThrustTime and lastSpellTime start at 0, so once readyToAct is set, a thrust or
        // spell can fire at once if Time.time already exceeds its interval.
        if (!isServer || !readyToAct || player == null) return;

        // The thrust takes priority: on a frame where it fires, the spell check is skipped even if
        // its interval has elapsed.
        if (Vector2.Distance(transform.position, player.position) <= thrustRange &&
            Time.time >= lastThrustTime + thrustCooldown)
        {
            ThrustAttack();
            lastThrustTime = Time.time;
        }
        else if (Time.time >= lastSpellTime + spellCastInterval)
        {
            CastSpell();
            lastSpellTime = Time.time;
        }
    }

    [Server]
    void ThrustAttack()
    {
        RpcPlayThrustAnimation();
        StartCoroutine(PerformThrustAttack());
    }

    [Server]
    IEnumerator PerformThrustAttack()
    {
        if (aiPath != null) aiPath.canMove = false;

        // The impulse pushes the boss's own body toward the player, a lunge of strength
        // knockbackForce, after any current velocity is cleared.
        Vector2 knockbackDir = (player.position - transform.position).normalized;

        if (TryGetComponent(out Rigidbody2D rb))
        {
            rb.velocity = Vector2.zero;
            rb.AddForce(knockbackDir * knockbackForce, ForceMode2D.Impulse);
        }

        yield return new WaitForSeconds(0.1f);

        // Distance is checked again 0.1 s after the lunge, so a player who has moved out of
        // thrustRange takes no damage.
        if (Vector2.Distance(transform.position, player.position) <= thrustRange &&
            player.TryGetComponent(out HealthSystem1 playerHealth))
        {
            playerHealth.TakeDamageServer(thrustDamage, transform.position);
        }

        yield return new WaitForSeconds(0.3f);

        // Movement is locked for 0.4 s in total, the 0.1 s and 0.3 s waits combined.
        if (aiPath != null) aiPath.canMove = true;
    }

    [ClientRpc]
    void RpcPlayThrustAnimation()
    {
        animator?.PlayThrust();
        
        // Jouer le son seulement pour les clients (pas le serveur)
        if (dashSound != null)
        {
            AudioSource.PlayClipAtPoint(dashSound, transform.position);
        }
    }

    [Server]
    void CastSpell()
    {
        // With either array empty, the cast does nothing, and so do the spawner loop and the
        // critical event, which both route through here.
        if (spawnPoints.Length == 0 || minionPrefabs.Length == 0)
        {
            return;
        }

        // The integer Random.Range excludes its upper bound, so each index from 0 to Length - 1
        // can be picked.
        Transform spawnPoint = spawnPoints[UnityEngine.Random.Range(0, spawnPoints.Length)];
        GameObject minionPrefab = minionPrefabs[UnityEngine.Random.Range(0, minionPrefabs.Length)];
        StartCoroutine(PerformCastSpell(spawnPoint.position, minionPrefab));
    }

    [Server]
    IEnumerator PerformCastSpell(Vector3 position, GameObject minionPrefab)
    {
        if (aiPath != null) aiPath.canMove = false;
        RpcPlayCastAnimation();

        if (spellProjectilePrefab != null)
        {
            GameObject projectile = Instantiate(spellProjectilePrefab, position, Quaternion.identity);
            NetworkServer.Spawn(projectile);
            Destroy(projectile, 2f);
        }

        // The minion appears one second after the cast starts, at the same spot as the projectile.
        yield return new WaitForSeconds(1f);

        NetworkServer.Spawn(Instantiate(minionPrefab, position, Quaternion.identity));
        RpcSpawnEffect(position);

        // Several casts can overlap, for example the four started on one critical tick; the first
        // to finish turns movement back on while the others are still waiting.
        if (aiPath != null) aiPath.canMove = true;
    }

    [ClientRpc]
    void RpcPlayCastAnimation()
    {
        animator?.PlayCast();
        
        // Jouer le son seulement pour les clients (pas le serveur)
        if (castSound != null)
        {
            AudioSource.PlayClipAtPoint(castSound, transform.position);
        }
    }

    IEnumerator MinionSpawner()
    {
        while (true)
        {
            // The interval is read on each pass, so entering the enraged state takes effect on the
            // next wait.
            yield return new WaitForSeconds(currentSpawnInterval);
            CastSpell();

            // Health is only checked after a wait, so the switch can lag by up to one interval.
            // With maxHealth 1000, enrage starts at 500 or less and the critical event at 250 or
            // less.
            if (!isEnraged && currentHealth <= maxHealth / 2f)
            {
                EnterEnragedState();
            }
            
            // Déclenche un événement critique quand la vie descend à 25%
            if (currentHealth <= maxHealth * 0.25f)
            {
                // No flag guards this, so every tick at or below a quarter health makes four casts
                // in total: the one above plus these three.
                TriggerCriticalEvent();
            }
        }
    }

    [ClientRpc]
    void RpcSpawnEffect(Vector3 position)
    {
        if (spawnEffect)
        {
            Instantiate(spawnEffect, position, Quaternion.identity);
        }
        
        if (spawnSound)
        {
            AudioSource.PlayClipAtPoint(spawnSound, position);
        }
    }

    [Server]
    void EnterEnragedState()
    {
        isEnraged = true;
        currentSpawnInterval = enragedSpawnInterval;
        RpcEnterEnragedVisual();
        StartCoroutine(ApplySpeedBoost());
    }

    IEnumerator ApplySpeedBoost()
    {
        if (aiPath != null)
        {
            // The old speed is restored after speedBoostDuration. Since isEnraged is set only
            // once, the boost runs only once.
            float originalSpeed = aiPath.maxSpeed;
            aiPath.maxSpeed += enragedSpeedBoost;
            yield return new WaitForSeconds(speedBoostDuration);
            aiPath.maxSpeed = originalSpeed;
        }
    }

    [ClientRpc]
    void RpcEnterEnragedVisual()
    {
        if (enragedEffect)
        {
            Instantiate(enragedEffect, transform.position, Quaternion.identity);
        }
    }

    [Server]
    void TriggerCriticalEvent()
    {
        // Exemple d'événement critique: lancer plusieurs sorts
        for (int i = 0; i < 3; i++)
        {
            CastSpell();
        }
    }

    [Server]
    protected override void Die(GameObject killerPlayer)
    {
        Debug.Log("Boss defeated!");
        // The hide call goes out before base.Die runs.
        RpcHideBossUI();
        base.Die(killerPlayer);
    }

    [ClientRpc]
    void RpcHideBossUI()
    {
        BossHealthUI.Instance?.Hide();
    }
}

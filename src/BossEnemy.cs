/*
 * Boss variant of the enemy that runs two endless loops on the server. One loop spawns minions
 * around the boss every currentSpawnInterval seconds, and the other shoots a fire projectile
 * toward the tracked player every fireInterval seconds. After each wave, health is checked: at
 * half or less the boss enters enraged mode once, which shortens the spawn interval and briefly
 * raises path speed, and at a quarter or less it spawns an extra wave. Effects and sounds play on
 * clients through RPCs, while minions and projectiles are synced with NetworkServer.Spawn.
 */
using UnityEngine;
using Mirror;
using System.Collections;
using Pathfinding;

public class BossEnemy : BaseEnemy
{
    [SerializeField] private GameObject[] minionPrefabs;
    [SerializeField] private float fireInterval = 8f;
    [SerializeField] private float spawnInterval = 10f;
    [SerializeField] private float enragedSpawnInterval = 5f;
    [SerializeField] private float spawnRadius = 3f; // distance autour du boss où les ennemis spawnent

    [SerializeField] private GameObject fireBreathPrefab;   // boss ne tire qu'UN type de feu
    [SerializeField] private Transform[] fireMouthPoints;   // bouches du boss (4 fixes)

    [SerializeField] private AudioClip spawnSound;
    [SerializeField] private GameObject spawnEffectPrefab;
    [SerializeField] private GameObject enragedEffect;
    [SerializeField] private AudioClip fireShootSound;

    [SerializeField] private float enragedSpeedBoost = 2f;
    [SerializeField] private float speedBoostDuration = 2f;

    /// <summary>
    /// Starts at spawnInterval and switches to enragedSpawnInterval on enrage. It is read at each
    /// wait, so the change applies from the next wave.
    /// </summary>
    private float currentSpawnInterval;
    private bool isEnraged = false;
    private AIPath aiPath;
    private EnemyAnimatorController animatorController;

    // --- SERVER --- //
    public override void OnStartServer()
    {
        // Set before base.OnStartServer so that TakeDamage treats this enemy as a boss from the
        // start.
        isBoss = true;
        base.OnStartServer();
        currentSpawnInterval = spawnInterval;
        StartCoroutine(SpawnMinionsLoop());
        StartCoroutine(FireBreathLoop());
    }

    // --- CLIENT --- //
    public override void OnStartClient()
    {
        base.OnStartClient();
        aiPath = GetComponent<AIPath>();
        animatorController = GetComponent<EnemyAnimatorController>();
    }

    // --- MINIONS CYCLE --- //
    private IEnumerator SpawnMinionsLoop()
    {
        while (true)
        {
            yield return new WaitForSeconds(currentSpawnInterval);

            SpawnMinions();

            if (!isEnraged && currentHealth <= maxHealth / 2f)
            {
                EnterEnragedMode();
            }

            // No flag guards this check, so as long as health stays at or below a quarter, every
            // cycle spawns 2 + 3 = 5 minions. With maxHealth 100, this starts at 25.
            if (currentHealth <= maxHealth * 0.25f)
            {
                TriggerCriticalEvent();
            }
        }
    }

    [Server]
    private void SpawnMinions(int count = 2)
    {
        // An empty array returns early, since Random.Range(0, 0) would give no valid index.
        if (minionPrefabs.Length == 0) return;

        for (int i = 0; i < count; i++)
        {
            // Normalizing places each minion exactly spawnRadius from the boss in a random
            // direction. With radius 3, minions land on a circle of 3 units.
            Vector2 randomDir = Random.insideUnitCircle.normalized;
            Vector3 spawnPos = transform.position + (Vector3)(randomDir * spawnRadius);

            GameObject minion = Instantiate(
                minionPrefabs[Random.Range(0, minionPrefabs.Length)],
                spawnPos,
                Quaternion.identity
            );
            NetworkServer.Spawn(minion); // 🔥 synchronisation Mirror
            // Sent once per minion, so each spawn position gets its own effect and sound on every
            // client.
            RpcPlaySpawnEffects(spawnPos); // 🔥 effets en réseau
        }
    }

    [ClientRpc]
    private void RpcPlaySpawnEffects(Vector3 pos)
    {
        if (spawnEffectPrefab)
            Instantiate(spawnEffectPrefab, pos, Quaternion.identity);

        if (spawnSound)
            AudioSource.PlayClipAtPoint(spawnSound, pos);
    }

    // --- FIRE BREATH CYCLE --- //
    private IEnumerator FireBreathLoop()
    {
        while (true)
        {
            yield return new WaitForSeconds(fireInterval);
            FireBreath();
        }
    }

    [Server]
    private void FireBreath()
    {
        if (fireBreathPrefab == null || player == null) return;

        // dir is the unit vector to the player. The projectile moves along it at a fixed 5 units
        // per second, so a player straight to the left gives velocity (-5, 0).
        Vector2 dir = (player.position - transform.position).normalized;
        int direction = GetDirectionFromVector(dir);

        // If fewer mouth points are assigned than the index needs, that shot is skipped.
        if (direction < 0 || direction >= fireMouthPoints.Length) return;

        Transform mouth = fireMouthPoints[direction];
        GameObject fire = Instantiate(fireBreathPrefab, mouth.position, Quaternion.identity);
        fire.GetComponent<Rigidbody2D>().velocity = dir * 5f;

        NetworkServer.Spawn(fire);
        RpcPlayFireSound(mouth.position);
    }

    [ClientRpc]
    private void RpcPlayFireSound(Vector3 firePosition)
    {
        if (fireShootSound != null)
            AudioSource.PlayClipAtPoint(fireShootSound, firePosition);
    }

    private int GetDirectionFromVector(Vector2 v)
    {
        // Picks the dominant axis, and a tie between |x| and |y| goes to the vertical branch.
        // Example: (0.6, -0.8) has the larger |y| with y negative, so mouth 0 is used.
        if (Mathf.Abs(v.x) > Mathf.Abs(v.y))
            return v.x > 0 ? 3 : 2; // droite : bouche 3, gauche : bouche 2
        else
            return v.y > 0 ? 1 : 0; // haut : bouche 1, bas : bouche 0
    }

    // --- BOSS BEHAVIOR --- //
    [Server]
    private void EnterEnragedMode()
    {
        isEnraged = true;
        currentSpawnInterval = enragedSpawnInterval;

        RpcEnterEnragedVisual(); // Sync visuelle
        StartCoroutine(SpeedBoost());
    }

    private IEnumerator SpeedBoost()
    {
        // Without an AIPath the coroutine ends at once with no boost. Otherwise the saved speed is
        // restored after speedBoostDuration, which undoes the boost.
        if (aiPath != null)
        {
            float originalSpeed = aiPath.maxSpeed;
            aiPath.maxSpeed += enragedSpeedBoost;
            yield return new WaitForSeconds(speedBoostDuration);
            aiPath.maxSpeed = originalSpeed;
        }
    }

    [ClientRpc]
    private void RpcEnterEnragedVisual()
    {
        if (enragedEffect)
            Instantiate(enragedEffect, transform.position, Quaternion.identity);
    }

    [Server]
    private void TriggerCriticalEvent()
    {
        SpawnMinions(3);
    }

    [Server]
    protected override void Die(GameObject killerPlayer)
    {
        // Adds nothing to the base death, which handles experience and destruction.
        base.Die(killerPlayer);
    }
}

/*
 * Drives the ordinary enemies and their helpers through the engine: chasing, damage and
 * experience, melee hits, the spawner, and the health-bar and animator followers. Spawn, also used
 * by the boss tests, builds an enemy inactive, lets the caller add or set components, then
 * activates it and registers it with NetworkServer, so Awake sees the finished object. Assertions
 * check targets, health, copies and positions after set engine times.
 */
using System.Linq;
using Mirror;
using Pathfinding;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EnemyJobsTests
{
    static GameObject At(string name, float x, float y = 0)
    {
        var go = new GameObject(name);
        go.transform.position = new Vector3(x, y, 0);
        return go;
    }

    /// <summary>An enemy as the game spawns it, built inactive so its fields are set before Awake.</summary>
    internal static T Spawn<T>(float x, System.Action<GameObject> lay = null) where T : BaseEnemy
    {
        GameObject go = At(typeof(T).Name, x);
        go.SetActive(false);
        go.AddComponent<NetworkIdentity>();
        go.AddComponent<CircleCollider2D>();
        go.AddComponent<AIDestinationSetter>();
        go.AddComponent<EnemyAnimatorController>();
        T enemy = go.AddComponent<T>();
        // The caller's changes land while the object is inactive; activating it afterwards wakes
        // its components with those changes in place, and the network spawn comes last.
        lay?.Invoke(go);
        go.SetActive(true);
        NetworkServer.Spawn(go);
        return enemy;
    }

    [Fact]
    public void EnemyChasesTheNearestPlayer()
    {
        // Only the host is started, and the test places its own tagged players at x = 5 and x = 2.
        Play.Lobby().StartHost();
        At("Far", 5).tag = "Player";
        GameObject near = At("Near", 2);
        near.tag = "Player";
        BaseEnemy enemy = Spawn<BaseEnemy>(0);

        Engine.Run(1f);
        Assert.Same(near.transform, enemy.GetComponent<AIDestinationSetter>().target);
        Engine.Run(1f);
        // A second later the enemy heads right at speed 1 and has covered about one unit; the
        // range allows for timing.
        Assert.Equal(new Vector3(1, 0, 0), enemy.GetComponent<AIPath>().velocity);
        Assert.InRange(enemy.transform.position.x, 0.95f, 1.01f);
    }

    [Fact]
    public void DamageUpdatesTheBarsAndDeathGivesTheKillerExperience()
    {
        ExperienceSystem xp = Play.Start().GetComponent<ExperienceSystem>();
        Image healthenemyBar = null;
        BaseEnemy enemy = Spawn<BaseEnemy>(10, go =>
        {
            go.AddComponent<Healthenemy>().healthBar = healthenemyBar = go.AddComponent<Image>();
            // Damage is halved through dommagereduit: 20 becomes 10, taking a full 100 to 90,
            // which is a fill of 0.9 on both bars.
            go.GetComponent<Healthenemy>().enemy = go.GetComponent<BaseEnemy>().Set("dommagereduit", 0.5f);
            var bar = new GameObject("HealthBar");
            bar.transform.SetParent(go.transform);
            bar.AddComponent<HealthBar>().Set("health", bar.AddComponent<Image>());
        });
        Engine.Frame();

        enemy.TakeDamage(20, xp.gameObject);
        Engine.Frame();
        Assert.Equal(90, enemy.currentHealth);
        Assert.Equal(0.9f, enemy.GetComponentInChildren<HealthBar>().GetComponent<Image>().fillAmount, 4);
        Assert.Equal(0.9f, healthenemyBar.fillAmount, 4);
        Assert.True(enemy.GetComponent<Animator>().WasTriggered("isHit"));

        // A killing blow credited to the player's object gives it 100 experience.
        enemy.TakeDamage(1000, xp.gameObject);
        Engine.Frame();
        Assert.True(enemy == null);
        Assert.Equal(100, xp.xpAmount);

        BaseEnemy other = Spawn<BaseEnemy>(10);
        // With no killer, the death gives no experience and the total stays at 100.
        other.TakeDamage(1000, null);
        Engine.Frame();
        Assert.True(other == null);
        Assert.Equal(100, xp.xpAmount);
    }

    [Fact]
    public void MeleeEnemyHitsAPlayerInRangeEveryCooldown()
    {
        HealthSystem1 health = Play.Start().GetComponent<HealthSystem1>();
        // Kept in place: the push shows in the body's velocity, as no collision stops it here.
        MeleeEnemy melee = Spawn<MeleeEnemy>(-1, go => go.GetComponent<Rigidbody2D>().simulated = false);
        melee.GetComponent<AIPath>().canMove = false;
        MeleeEnemy far = Spawn<MeleeEnemy>(3);
        far.GetComponent<AIPath>().canMove = false;

        Engine.Run(1.5f);
        // One hit of 15 lands within the first 1.5 s and another by 3 s; the hit also turns the
        // attacker's body velocity negative in x.
        Assert.Equal(985, health.healthAmount);
        Assert.True(melee.GetComponent<Animator>().WasTriggered("isAttacking"));
        Assert.True(melee.GetComponent<Rigidbody2D>().velocity.x < 0);
        Engine.Run(1.5f);
        Assert.Equal(970, health.healthAmount);
    }

    [Fact]
    public void SpawnerKeepsUpToMaxEnemiesNearAPlayer()
    {
        Play.Lobby().StartHost();
        GameObject prefab = Scenes.NetworkPrefab("Gobelin");
        EnemySpawner Spawner(float x, bool once, bool player)
        {
            GameObject go = At("Spawner", x);
            go.AddComponent<NetworkIdentity>();
            go.AddComponent<EnemySpawner>().Set("enemyPrefabs", new[] { prefab }).Set("maxEnemies", 2)
                .Set("Spawnunefois", once).Set("playerLayer", (LayerMask)(1 << 9));
            // The player stands 5 units from its spawner on layer 9, which matches the mask 1 << 9
            // that OverlapCircleAll tests bit by bit.
            if (player) At("Joueur", x + 5).AddComponent<CircleCollider2D>().gameObject.layer = 9;
            NetworkServer.Spawn(go);
            return go.GetComponent<EnemySpawner>();
        }
        EnemySpawner[] spawners = { Spawner(0, false, true), Spawner(100, true, true), Spawner(200, false, false) };
        GameObject[] Near(EnemySpawner s) => Object.FindObjectsOfType<GameObject>().Where(g => g.name == "Gobelin(Clone)" && Vector2.Distance(g.transform.position, s.transform.position) <= 1).ToArray();

        Engine.Run(15f);
        // Every 15 s the repeating spawner adds one up to its cap of 2; the spawner set to spawn
        // once stops at 1; the spawner with no player spawns none.
        Assert.Equal(new[] { 1, 1, 0 }, spawners.Select(s => Near(s).Length));
        Engine.Run(15f);
        Assert.Equal(new[] { 2, 1, 0 }, spawners.Select(s => Near(s).Length));
        Engine.Run(15f);
        Assert.Equal(new[] { 2, 1, 0 }, spawners.Select(s => Near(s).Length));
        // Removing one from the capped spawner lets it fill back to 2 within 15 s.
        Object.Destroy(Near(spawners[0])[0]);
        Engine.Run(15f);
        Assert.Equal(new[] { 2, 1, 0 }, spawners.Select(s => Near(s).Length));
    }

    [Fact]
    public void HealthBarFollowsItsTargetAndTheAnimatorFollowsThePath()
    {
        Scenes.MainCamera();
        HealthBarFollow follow = At("Bar", 0).AddComponent<HealthBarFollow>();
        follow.target = At("Target", 3, 1).transform;
        EnemyAnimatorController animated = At("Walker", 0).AddComponent<EnemyAnimatorController>();
        AIPath path = animated.GetComponent<AIPath>();
        path.maxSpeed = 2;
        path.destination = new Vector3(100, 0, 0);

        Engine.Run(0.1f);
        // The bar sits 2 units above its target, so (3, 1) becomes (3, 3).
        Assert.Equal(new Vector3(3, 3, 0), follow.transform.position);
        Animator animator = animated.GetComponent<Animator>();
        // Moving right at maxSpeed 2 gives x 2, y 0 and magnitude 2.
        Assert.Equal((2f, 0f, 2f), (animator.GetFloat("AnimMoveX"), animator.GetFloat("AnimMoveY"), animator.GetFloat("AnimMoveMagnitude")));
    }
}

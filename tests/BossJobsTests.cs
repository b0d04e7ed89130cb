/*
 * Runs the two boss enemies, their fire breath and the boss health bar inside a started game,
 * advancing the engine by set seconds and checking positions, copies, speeds and health. Helpers
 * count spawned copies by name and build the fire prefab and the bar ahead of use, the bar
 * inactive while its fields are set. Each test opens with Play.Start, which resets the engine and
 * leaves the host's player in the gameplay scene.
 */
using System.Linq;
using Mirror;
using Pathfinding;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BossJobsTests
{
    /// <summary>
    /// Matches only copies, named after their prefab with "(Clone)" added, so the prefab itself is
    /// not counted.
    /// </summary>
    static GameObject[] Copies(string name) => Object.FindObjectsOfType<GameObject>().Where(g => g.name == name + "(Clone)").ToArray();

    static GameObject FirePrefab()
    {
        GameObject fire = Scenes.NetworkPrefab("Feu");
        fire.AddComponent<FireBreath>();
        // With the body and the trigger collider, Physics2D.Step can pair the fire with a collider
        // it overlaps on another object.
        fire.AddComponent<Rigidbody2D>();
        fire.AddComponent<CircleCollider2D>().isTrigger = true;
        return fire;
    }

    static BossHealthUI BossBar()
    {
        var go = new GameObject("BossBar");
        // Inactive while its slider and canvas group are set, so the bar already has them when it
        // wakes.
        go.SetActive(false);
        go.AddComponent<BossHealthUI>().Set("bossHealthSlider", go.AddComponent<Slider>()).Set("canvasGroup", go.AddComponent<CanvasGroup>());
        go.SetActive(true);
        return go.GetComponent<BossHealthUI>();
    }

    [Fact]
    public void BossBreathesFireAndSendsWavesThatGrowWithItsWounds()
    {
        Play.Start();
        BossEnemy boss = EnemyJobsTests.Spawn<BossEnemy>(-10, go =>
        {
            Transform[] mouths = new[] { (0, -1), (0, 1), (-1, 0), (1, 0) }.Select(p =>
            {
                var mouth = new GameObject("Bouche");
                mouth.transform.SetParent(go.transform);
                mouth.transform.localPosition = new Vector3(p.Item1, p.Item2, 0);
                return mouth.transform;
            }).ToArray();
            go.GetComponent<AIPath>().canMove = false;
            go.GetComponent<BossEnemy>().Set("minionPrefabs", new[] { Scenes.NetworkPrefab("Sbire") }).Set("fireBreathPrefab", FirePrefab()).Set("fireMouthPoints", mouths);
        });
        AIPath path = boss.GetComponent<AIPath>();

        Engine.Run(8f);
        GameObject fire = Assert.Single(Copies("Feu"));
        // The (1, 0) mouth gives -10 + 1 = -9, and the breath leaves it moving right at 5 units a
        // second.
        Assert.Equal(new Vector3(-9, 0, 0), fire.transform.position);
        Assert.Equal(new Vector2(5, 0), fire.GetComponent<Rigidbody2D>().velocity);

        // After 60 damage the boss is expected to raise two minions 3 units away and to run at
        // speed 3, slowing to 1 two seconds later.
        boss.TakeDamage(60, null);
        Engine.Run(2f);
        Assert.Equal(2, Copies("Sbire").Length);
        Assert.All(Copies("Sbire"), m => Assert.Equal(3, Vector2.Distance(m.transform.position, boss.transform.position), 4));
        Assert.Equal(3, path.maxSpeed);
        Engine.Run(2f);
        Assert.Equal(1, path.maxSpeed);
        Engine.Run(3f);
        Assert.Equal(4, Copies("Sbire").Length);
        boss.TakeDamage(20, null);
        Engine.Run(5f);
        Assert.Equal(9, Copies("Sbire").Length);
    }

    [Fact]
    public void CastingBossThrustsNearPlayersAndCastsAtFarOnes()
    {
        HealthSystem1 health = Play.Start().GetComponent<HealthSystem1>();
        CastingBoss near = EnemyJobsTests.Spawn<CastingBoss>(-1, go => go.GetComponent<AIPath>().maxSpeed = 0.2f);
        Engine.Run(2.5f);
        Assert.True(near.GetComponent<Animator>().WasTriggered("isThrusting"));
        // The thrust has been triggered but has not hurt yet; the 30 points land within the next
        // 0.1 s, and the boss is carried 0.4 to the right.
        Assert.Equal(1000, health.healthAmount);
        float before = near.transform.position.x;
        Engine.Run(0.1f);
        Assert.Equal(970, health.healthAmount);
        Assert.Equal(before + 0.4f, near.transform.position.x, 3);

        Play.Start();
        BossHealthUI bar = BossBar();
        var point = new GameObject("Point");
        point.transform.position = new Vector3(-10, 5, 0);
        // At x = -10, with one spawn point straight above it at (-10, 5), one minion prefab and a
        // spell prefab.
        CastingBoss far = EnemyJobsTests.Spawn<CastingBoss>(-10, go => go.GetComponent<CastingBoss>()
            .Set("spawnPoints", new[] { point.transform }).Set("minionPrefabs", new[] { Scenes.NetworkPrefab("Sbire") }).Set("spellProjectilePrefab", Scenes.NetworkPrefab("Sort")));
        Engine.Run(6f);
        Assert.True(far.GetComponent<Animator>().WasTriggered("isCasting"));
        Assert.Equal(point.transform.position, Assert.Single(Copies("Sort")).transform.position);
        Assert.Empty(Copies("Sbire"));
        Vector3 casting = far.transform.position;
        // While casting, the boss holds still; at about 1 s the minion appears on the spell's
        // spot, and the spell lingers another second.
        Engine.Run(0.9f);
        Assert.Equal(casting, far.transform.position);
        Engine.Run(0.1f);
        Assert.Equal(point.transform.position, Assert.Single(Copies("Sbire")).transform.position);
        Assert.Single(Copies("Sort"));
        Engine.Run(1f);
        Assert.Empty(Copies("Sort"));

        far.TakeDamage(1000, null);
        // Killing the boss hides the bar again.
        Assert.Equal(0, bar.GetComponent<CanvasGroup>().alpha);
    }

    [Fact]
    public void BossHealthBarShowsOnlyForBosses()
    {
        Play.Start();
        BossHealthUI bar = BossBar();
        CanvasGroup group = bar.GetComponent<CanvasGroup>();

        EnemyJobsTests.Spawn<MeleeEnemy>(30).TakeDamage(30, null);
        Assert.Equal(0, group.alpha);
        foreach (BaseEnemy boss in new BaseEnemy[] { EnemyJobsTests.Spawn<BossEnemy>(40), EnemyJobsTests.Spawn<CastingBoss>(50) })
        {
            // Hidden before each boss so that boss's own damage must show the bar; 30 damage
            // leaves the slider at 0.7.
            bar.Hide();
            boss.TakeDamage(30, null);
            Assert.Equal(1, group.alpha);
            Assert.Equal(0.7f, bar.GetComponent<Slider>().value, 4);
        }
    }

    [Fact]
    public void FireBurnsThePlayerItTouchesOrFadesAway()
    {
        // Spawned on the player's position; one frame burns 40 health and destroys the fire.
        GameObject player = Play.Start();
        GameObject fire = Object.Instantiate(FirePrefab(), player.transform.position, Quaternion.identity);
        NetworkServer.Spawn(fire);
        Engine.Frame();
        Assert.Equal(960, player.GetComponent<HealthSystem1>().healthAmount);
        // Unity-style == reports a destroyed object as null although the reference remains, which
        // Assert.Null would miss.
        Assert.True(fire == null);

        GameObject astray = Object.Instantiate(FirePrefab(), new Vector3(50, 50, 0), Quaternion.identity);
        NetworkServer.Spawn(astray);
        // Far from anyone, the fire outlives 2.9 s but is gone by 3.1 s.
        Engine.Run(2.9f);
        Assert.True(astray != null);
        Engine.Run(0.2f);
        Assert.True(astray == null);
    }
}

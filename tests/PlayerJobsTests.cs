/*
 * Exercises the networked player's components (movement, attacking, debug keys, health, death and
 * experience) by starting a play session through Play.Start and then driving input and frames with
 * Input and Engine. Each test sets up its own session, and the remote: true form adds a second
 * player that Remote reaches. Assertions read component fields, animator parameters, UI text and
 * fill amounts, and the active scene to check the results.
 */
using Mirror;
using Pathfinding;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class PlayerJobsTests
{
    /// <summary>
    /// Lets each test read a named member through Play.Field without writing the Play prefix each
    /// time.
    /// </summary>
    static T Field<T>(object owner, string name) => Play.Field<T>(owner, name);

    /// <summary>
    /// Looks up the player object of the connection stored under key 1 in
    /// NetworkServer.connections, which the remote: true tests treat as the non-local player.
    /// </summary>
    static GameObject Remote() => NetworkServer.connections[1].identity.gameObject;

    /// <summary>
    /// Holds the key for exactly one frame, so a key-down handler sees one press and fires once.
    /// </summary>
    static void Key(KeyCode key)
    {
        Input.Press(key);
        Engine.Frame();
        Input.Release(key);
    }

    /// <summary>
    /// Turning off AIPath movement keeps each enemy at its spawn x, so the reach checks in the
    /// attack tests depend only on the spawn distance.
    /// </summary>
    static BaseEnemy Enemy(float x, int layer = Scenes.EnemyLayer) => EnemyJobsTests.Spawn<BaseEnemy>(x, go =>
    {
        go.layer = layer;
        go.GetComponent<AIPath>().canMove = false;
    });

    [Fact]
    public void LocalPlayerMovesWithTheAxesAndFacesItsLastDirection()
    {
        GameObject player = Play.Start();
        PlayerController controller = player.GetComponent<PlayerController>();
        Animator animator = player.GetComponentInChildren<Animator>();
        Transform attackPoint = Field<Transform>(controller, "attackPoint");
        Assert.True(Field<GameObject>(controller, "canv").activeSelf);
        Assert.True(Field<Image>(player.GetComponent<HealthSystem1>(), "healthBar").transform.parent.gameObject.activeSelf);
        Assert.True(Field<Image>(player.GetComponent<ExperienceSystem>(), "experienceBar").transform.parent.gameObject.activeSelf);

        // Moving 1 s at full axis should cover about 3 units, so the speed is 3 units per second;
        // the range allows for the first frame's start.
        Input.SetAxis("Horizontal", 1);
        Engine.Run(1f);
        Assert.InRange(player.transform.position.x, 3 - 0.07f, 3 + 0.01f);
        Assert.True(animator.GetBool("IsMoving"));
        Assert.Equal(1, animator.GetFloat("inputX"));
        Assert.Equal(1, animator.GetFloat("lastInputX"));
        Assert.Equal(new Vector3(0.5f, 0, 0), attackPoint.localPosition);

        Input.SetAxis("Horizontal", -1);
        Engine.Run(0.1f);
        Assert.True(animator.transform.localScale.x < 0);
        Assert.Equal(new Vector3(-0.5f, 0, 0), attackPoint.localPosition);

        // The diagonal input (1, 1) must give a velocity magnitude of 3 rather than 3 × √2 ≈ 4.24,
        // so the input is normalized.
        Input.SetAxis("Horizontal", 1);
        Input.SetAxis("Vertical", 1);
        Engine.Run(0.1f);
        Assert.Equal(3, player.GetComponent<Rigidbody2D>().velocity.magnitude, 4);

        // Once both axes are zero the facing keeps the last normalized input, so lastInputX is
        // 1/√2 ≈ 0.7071.
        Input.SetAxis("Horizontal", 0);
        Input.SetAxis("Vertical", 0);
        Engine.Run(0.1f);
        Assert.Equal(Vector2.zero, player.GetComponent<Rigidbody2D>().velocity);
        Assert.False(animator.GetBool("IsMoving"));
        Assert.Equal(0.7071f, animator.GetFloat("lastInputX"), 3);
    }

    [Fact]
    public void SetCanMoveLocksOnlyTheLocalPlayer()
    {
        GameObject player = Play.Start(remote: true);
        PlayerController controller = player.GetComponent<PlayerController>();
        BaseEnemy enemy = Enemy(1);

        // While movement is locked, holding the attack button must not hurt the enemy at x = 1, so
        // attacks are blocked as well as motion.
        controller.SetCanMove(false);
        Input.SetAxis("Horizontal", 1);
        Input.Press(KeyCode.Mouse0);
        Engine.Run(0.5f);
        Assert.Equal(Vector2.zero, player.GetComponent<Rigidbody2D>().velocity);
        Assert.Equal(0, player.transform.position.x);
        Assert.Equal(100, enemy.currentHealth);

        controller.SetCanMove(true);
        Input.Release(KeyCode.Mouse0);
        Engine.Run(0.5f);
        Assert.True(player.transform.position.x > 1);

        // The remote player's canMove stays true after the call, so only the local player's
        // controller applies SetCanMove.
        Remote().GetComponent<PlayerController>().SetCanMove(false);
        Assert.True(Field<bool>(Remote().GetComponent<PlayerController>(), "canMove"));
    }

    [Fact]
    public void AttackHitsEnemiesInReachOnTheirLayerOncePerSecond()
    {
        Play.Start();
        BaseEnemy near = Enemy(1), far = Enemy(3), otherLayer = Enemy(1, 0);
        Animator animator = Object.FindObjectOfType<PlayerController>().GetComponentInChildren<Animator>();

        // The first hit takes 20 health (100 → 80). With the button held, no second hit lands by
        // 0.9 s, and one does by 1.1 s (80 → 60).
        Input.Press(KeyCode.Mouse0);
        Engine.Frame();
        Assert.Equal(80, near.currentHealth);
        Assert.True(animator.WasTriggered("attack"));
        Engine.Run(0.9f);
        Assert.Equal(80, near.currentHealth);
        Engine.Run(0.2f);
        Assert.Equal(60, near.currentHealth);
        Assert.Equal(100, far.currentHealth);
        Assert.Equal(100, otherLayer.currentHealth);
    }

    [Fact]
    public void DebugKeysTeleportBoostLevelAndHeal()
    {
        GameObject player = Play.Start();
        PlayerController controller = player.GetComponent<PlayerController>();
        HealthSystem1 health = player.GetComponent<HealthSystem1>();

        // The H key sets damage to 120 and B sets speed to 4 as fixed values, N raises the level
        // by one and V restores full health.
        Key(KeyCode.I);
        Assert.Equal(new Vector3(-70.92f, 86.1463f, -0.07077847f), player.transform.position);
        Key(KeyCode.H);
        Assert.Equal(120, controller.attackDamage);
        Key(KeyCode.B);
        Assert.Equal(4, controller.speed);
        Key(KeyCode.N);
        Assert.Equal(2, player.GetComponent<ExperienceSystem>().currentLevel);
        health.healthAmount = 10;
        Key(KeyCode.V);
        Assert.Equal(health.maxHealth, health.healthAmount);
    }

    [Fact]
    public void DamageUpdatesTheBarAndFlashesOnlyOnTheServerOrLocalPlayer()
    {
        GameObject player = Play.Start(remote: true);
        HealthSystem1 health = player.GetComponent<HealthSystem1>();
        SpriteRenderer sprite = player.GetComponentInChildren<SpriteRenderer>();
        Image bar = Field<Image>(health, "healthBar");

        // Taking 150 from 1000 leaves 850, so the bar fill is 850 / 1000 = 0.85. The red flash has
        // faded back to white after 0.5 s.
        health.TakeDamageServer(150, Vector2.zero);
        Engine.Frame();
        Assert.Equal(850, health.healthAmount);
        Assert.Equal("850 / 1000", bar.GetComponentInChildren<TMP_Text>().text);
        Assert.Equal(0.85f, bar.fillAmount, 4);
        Assert.Equal(Color.red, sprite.color);
        Engine.Run(0.5f);
        Assert.Equal(Color.white, sprite.color);

        health.CmdReceiveDamage(100, Vector2.zero);
        Assert.Equal(750, health.healthAmount);
        // A negative amount leaves health unchanged, so damage cannot be used to heal.
        health.CmdReceiveDamage(-100, Vector2.zero);
        Assert.Equal(750, health.healthAmount);
        HealthSystem1 other = Remote().GetComponent<HealthSystem1>();
        // A direct TakeDamage on the remote player's copy leaves its health at 1000.
        other.TakeDamage(100, Vector2.zero);
        Assert.Equal(1000, other.healthAmount);
    }

    [Fact]
    public void DeathSendsEveryoneToMenuMortAndCleansUp()
    {
        HealthSystem1 health = Play.Start(remote: true).GetComponent<HealthSystem1>();

        health.TakeDamageServer(5000, Vector2.zero);
        Assert.Equal(0, health.healthAmount);
        Assert.Equal(Scenes.GameOver, SceneManager.GetActiveScene().name);
        // The networked objects still exist in the frame where the scene changes, and they are
        // gone one frame later.
        Assert.NotEmpty(Object.FindObjectsOfType<NetworkIdentity>());
        Engine.Frame();
        Assert.Empty(Object.FindObjectsOfType<NetworkIdentity>());
        Assert.Null(Object.FindObjectOfType<NetworkRoom>());
    }

    [Fact]
    public void ExperienceLevelsUpOnceOrSeveralTimes()
    {
        GameObject player = Play.Start();
        ExperienceSystem xp = player.GetComponent<ExperienceSystem>();
        HealthSystem1 health = player.GetComponent<HealthSystem1>();

        // Adding 300 XP at level 1 leaves 50, so the first threshold was 250. The next one is 250
        // × 1.3 = 325.
        xp.AddExperience(300);
        Engine.Frame();
        Assert.Equal((2, 50f, 325), (xp.currentLevel, xp.xpAmount, xp.maxXp));
        Assert.Equal((25, 3.05f), (player.GetComponent<PlayerController>().attackDamage, player.GetComponent<PlayerController>().speed));
        Assert.Equal((1100f, 1100f), (health.maxHealth, health.healthAmount));
        Assert.Equal("Level : 2", Field<TMP_Text>(xp, "niveau").text);
        Assert.Equal("50 / 325", Field<TMP_Text>(xp, "progressionxp").text);
        Assert.Equal(50f / 325, Field<Image>(xp, "experienceBar").fillAmount, 5);

        ExperienceSystem fresh = Play.Start().GetComponent<ExperienceSystem>();
        // Adding 600 XP goes through two levels: 600 − 250 − 325 = 25 remains, and the third
        // threshold is 325 × 1.3 = 422.5, stored as 422.
        fresh.GainExperience(600);
        Assert.Equal((3, 25f, 422), (fresh.currentLevel, fresh.xpAmount, fresh.maxXp));
    }
}

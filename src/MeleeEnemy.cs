/*
 * Melee enemy driven on the server. After a 0.5 s delay, Update attacks whenever the player is
 * within attackRange and attackCooldown has passed, dealing attackDamage through HealthSystem1 and
 * playing an attack animation on clients through an RPC.
 */
using Mirror;
using UnityEngine;
using Pathfinding;
using UnityEngine.UI;

public class MeleeEnemy : BaseEnemy
{
    [SerializeField] private float attackDamage = 15f;
    [SerializeField] private float attackCooldown = 1.5f;
    [SerializeField] private float attackRange = 1.5f;
    [SerializeField] private float knockbackForce = 2f;

    private bool readyToAct = false;
    private float lastAttackTime;
    private EnemyAnimatorController animatorController;
    public override void OnStartServer()
    {
        base.OnStartServer();
        StartCoroutine(EnableAttackAfterDelay());
    }

    System.Collections.IEnumerator EnableAttackAfterDelay()
    {
        yield return new WaitForSeconds(0.5f);
        readyToAct = true;
    }
    public override void OnStartClient()
    {
        base.OnStartClient();
        // Set only where a client runs; on a dedicated server it stays null, and the
        // null-conditional call in the RPC handles that.
        animatorController = GetComponent<EnemyAnimatorController>();
    }

    public override void Update()
    {
        // Unlike the boss, this returns before base.Update, so the base update logic runs only
        // where a server is active.
        if (!NetworkServer.active) return;

        base.Update();

        if (!readyToAct || player == null) return;

        if (Vector2.Distance(transform.position, player.position) <= attackRange &&
            Time.time >= lastAttackTime + attackCooldown)
        {
            Attack();
            lastAttackTime = Time.time;
        }
    }

  [Server]
  void Attack()
{
    // Seul le serveur applique les dégâts et déclenche l'animation
    if (Vector2.Distance(transform.position, player.position) <= attackRange)
    {
        // The attack animation plays only when the range check passes, whether or not the player
        // has a HealthSystem1.
        RpcPlayAttackAnimation();


        Vector2 knockbackDir = (player.position - transform.position).normalized;

        if (player.TryGetComponent(out HealthSystem1 playerHealth))
        {
            playerHealth.TakeDamageServer(attackDamage, transform.position);

            if (TryGetComponent(out Rigidbody2D rb))
            {
                // The negated direction pushes the enemy away from the player, and only after
                // damage has been dealt.
                rb.AddForce(-knockbackDir * knockbackForce, ForceMode2D.Impulse);
            }
        }
    }
}

    [ClientRpc]
    void RpcPlayAttackAnimation()
    {
        animatorController?.PlayAttack();
    }
}

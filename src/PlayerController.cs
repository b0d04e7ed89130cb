using System.Collections;
using Mirror;
using UnityEngine;

/// <summary>
/// The local player reads input and drives its own Rigidbody2D. The server checks attacks and owns
/// the SyncVars, which then reach every client.
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
public class PlayerController : NetworkBehaviour
{
    [SerializeField]
    private Transform attackPoint;

    [SerializeField]
    private LayerMask enemyLayers;

    [SerializeField]
    private Transform spriteChild;

    private Rigidbody2D rb;
    private Animator animator;

    [SyncVar(hook = nameof(OnMovementChange))]
    private Vector2 syncMovement;

    /// <summary>
    /// Defaults to right, so facing and the attack point are defined before any input arrives.
    /// </summary>
    [SyncVar(hook = nameof(OnLastDirectionChange))]
    private Vector2 syncLastDirection = Vector2.right;
    [SyncVar(hook = nameof(OnIsAttackingChange))]
    private bool isAttacking;
    private float attackTime;
    /// <summary>
    /// This is the server's own cooldown, kept apart from the client's attackTime. Commands sent
    /// faster than timeBetweenAttack are still dropped here.
    /// </summary>
    private float serverNextAttackTime;

    [SerializeField]
    private float timeBetweenAttack = 1;

    [SerializeField]
    private float attackRange = 0.8f;

    [SyncVar]
    public int attackDamage = 20;
    private Vector2 currentInputMovement;

    [SyncVar]
    public float speed = 3f;

    [SerializeField]
    private Vector3 teleportTargetPosition = new Vector3(-70.92f, 86.1463f, -0.07077847f);

    [SerializeField]
    private GameObject canv;

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        // The animator is optional, and every later use checks it for null.
        if (spriteChild != null)
        {
            animator = spriteChild.GetComponent<Animator>();
        }
    }

    private bool canMove = true;
    private Vector2 currentLocalDirection = Vector2.right;

    private void Update()
    {
        if (!isLocalPlayer)
            return;

        // While movement is locked, attack input is ignored too.
        if (canMove)
        {
            // Handle input and attack only if can move
            HandleAttack();
            HandleMovementInput();
        }
        else
        {
            // Si on ne peut pas bouger, s'assurer que la vélocité est nulle
            if (rb.velocity != Vector2.zero)
            {
                rb.velocity = Vector2.zero;
                CmdUpdateMovementAndDirection(Vector2.zero, currentLocalDirection);
            }
        }

        if (Input.GetKey(KeyCode.I))
        {
            Debug.Log("1");
            transform.position = teleportTargetPosition;
        }
        if (Input.GetKeyDown(KeyCode.H))
        {
            Debug.Log("2");
            attackDamage = attackDamage + 100;
        }
        if (Input.GetKeyDown(KeyCode.B))
        {
            Debug.Log("3");
            speed = speed + 1;
        }
    }

    // SyncVar Hook pour la direction du mouvement (actuel)
    void OnMovementChange(Vector2 oldMovement, Vector2 newMovement)
    {
        syncMovement = newMovement;
        // Runs on clients when the server value changes, so remote players animate from the synced
        // movement.
        UpdateAnimations();
    }

    // SyncVar Hook pour la dernière direction de regard
    void OnLastDirectionChange(Vector2 oldDir, Vector2 newDir)
    {
        syncLastDirection = newDir;
        UpdateAnimations();
        if (attackPoint != null)
        {
            // This offsets the attack point by half a unit, so facing (0,-1) puts it at (0,-0.5).
            attackPoint.localPosition = syncLastDirection * 0.5f; // Position du point d'attaque basée sur la direction
        }
    }

    void OnIsAttackingChange(bool oldAttacking, bool newAttacking)
    {
        isAttacking = newAttacking;
        // La coroutine EndAttackAfterAnimation est déclenchée par le RPC RpcAttackEffects
        // Mais la coroutine EndAttackAfterAnimation gère déjà la fin basée sur la durée de l'animation
    }

    public override void OnStartLocalPlayer()
    {
        base.OnStartLocalPlayer();
        // Enable client-specific objects like UI
        canv.SetActive(true);
    }

    private void FixedUpdate()
    {
        if (!isLocalPlayer)
            return;

        // Appliquer la vélocité directement sur le Rigidbody du joueur local
        if (canMove && currentInputMovement != Vector2.zero && !isAttacking)
        {
            // Input does not set velocity while an attack is in progress.
            rb.velocity = currentInputMovement * speed;
        }
        // Arrêter le joueur si pas d'input
        else if (canMove && currentInputMovement == Vector2.zero && rb.velocity != Vector2.zero)
        {
            rb.velocity = Vector2.zero;
        }
    }

    private void HandleMovementInput()
    {
        // Get movement input
        currentInputMovement.x = Input.GetAxisRaw("Horizontal");
        currentInputMovement.y = Input.GetAxisRaw("Vertical");
        // Normalizing keeps the diagonal speed equal to the straight speed: (1,1) becomes about
        // (0.707,0.707), so speed 3 stays 3.
        currentInputMovement = currentInputMovement.normalized;

        // Update last direction if moving
        if (currentInputMovement != Vector2.zero)
        {
            // The last nonzero direction is kept, so facing persists while idle.
            currentLocalDirection = currentInputMovement;
        }

        // Send movement and direction updates to the server via command
        CmdUpdateMovementAndDirection(currentInputMovement, currentLocalDirection);

        // Update local attack point position based on local direction
        if (attackPoint != null)
        {
            attackPoint.localPosition = currentLocalDirection * 0.5f; // Local position update
        }
    }

    [Command]
    private void CmdUpdateMovementAndDirection(Vector2 newMovement, Vector2 newLastDirection)
    {
        // Magnitude is capped at 1, so (3,4) arrives as (0.6,0.8).
        syncMovement = Vector2.ClampMagnitude(newMovement, 1f);
        syncLastDirection = Vector2.ClampMagnitude(newLastDirection, 1f);
    }

    private void HandleAttack()
    {
        if (Input.GetMouseButton(0) && Time.time >= attackTime && !isAttacking) // Ajouté !isAttacking pour éviter de spammer l'attaque
        {
            CmdAttack(); // Envoyer la commande d'attaque au serveur
            attackTime = Time.time + timeBetweenAttack;
        }
    }

    [Command]
    private void CmdAttack()
    {
        // Sécurité: Ne pas traiter l'attaque si déjà en train d'attaquer
        if (isAttacking || Time.time < serverNextAttackTime)
            return;

        serverNextAttackTime = Time.time + timeBetweenAttack;

        // Le serveur met à jour son état isAttacking (qui va synchroniser la variable SyncVar)
        isAttacking = true;

        // Le serveur dit à tous les clients de jouer l'animation d'attaque
        RpcAttackEffects();

        // Effectuer l'attaque sur le serveur (détection des collisions, dégâts)
        Collider2D[] enemiesHit = Physics2D.OverlapCircleAll(attackPoint.position, attackRange, enemyLayers);
        foreach (Collider2D enemy in enemiesHit)
        {
            BaseEnemy enemyLogic;
            if (enemy.TryGetComponent(out enemyLogic))
            {
                // The server's attackDamage value is used here.
                enemyLogic.TakeDamage(attackDamage, gameObject);
            }
        }
    }

    // RPC server -> all clients to play attack effects
    [ClientRpc]
    private void RpcAttackEffects()
    {
        if (animator != null)
        {
            animator.SetTrigger("attack");
            Debug.Log($"[Client {name}] Playing attack animation.");
        }
        // Every client runs this coroutine, but only the owning client clears isAttacking through
        // the command.
        StartCoroutine(EndAttackAfterAnimation());
    }

    private IEnumerator EndAttackAfterAnimation()
    {
        float attackDuration = GetAttackAnimationDuration();
        yield return new WaitForSeconds(attackDuration);
        if (isLocalPlayer)
        {
            CmdSetIsAttacking(false);
        }
        Debug.Log($"[Client {name}] Attack animation ended.");
    }

    [Command]
    private void CmdSetIsAttacking(bool attacking)
    {
        isAttacking = attacking;
    }

    private float GetAttackAnimationDuration()
    {
        if (animator != null)
        {
            // Only the state on layer 0 at the moment of the call is checked. If it is not named
            // attack, the 0.5 second default applies.
            AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
            if (state.IsName("attack"))
            {
                return state.length;
            }
            Debug.LogWarning("Animator state 'attack' not found. Using default duration.");
        }
        return 0.5f; // Durée par défaut
    }

    private void UpdateAnimations()
    {
        bool isMoving = syncMovement != Vector2.zero;

        if (animator != null)
        {
            animator.SetBool("IsMoving", isMoving);
            if (isMoving)
            {
                animator.SetFloat("inputX", syncMovement.x);
                animator.SetFloat("inputY", syncMovement.y);
            }
            animator.SetFloat("lastInputX", syncLastDirection.x);
            animator.SetFloat("lastInputY", syncLastDirection.y);

            // Horizontal movement flips the sprite by the sign of scale.x and keeps its size.
            // Purely vertical movement keeps the current flip.
            if (syncMovement.x != 0 && spriteChild != null)
            {
                Vector3 scale = spriteChild.localScale;
                scale.x = Mathf.Abs(scale.x) * (syncMovement.x < 0 ? -1 : 1);
                spriteChild.localScale = scale;
            }
        }
    }

    public void SetCanMove(bool move)
    {
        // Only the owning client may send the command, so calls on other instances do nothing.
        if (isLocalPlayer)
        {
            // Send command to server to update canMove state there
            CmdSetCanMove(move);
        }
    }

    // Command to change canMove state on the server
    [Command]
    public void CmdSetCanMove(bool move)
    {
        // Update the variable on the server
        canMove = move;
        // If disabling movement, also stop any current server-side velocity
        if (!move)
        {
            rb.velocity = Vector2.zero;
        }

        // The owning client's Update reads canMove locally, so the server has to relay the new
        // value.
        RpcSetCanMove(move);
    }

    // ClientRpc pour informer tous les clients si le joueur peut bouger
    [ClientRpc]
    public void RpcSetCanMove(bool move)
    {
        canMove = move;

        // Si on reçoit "false" (on ne peut pas se déplacer)
        if (!move && !isLocalPlayer)
        {
            rb.velocity = Vector2.zero;
        }
        else if (!move && isLocalPlayer) // Pour le joueur local, s'assurer que la vélocité du Rigidbody soit nulle immédiatement
        {
            rb.velocity = Vector2.zero;
        }
    }

    // Keep Gizmos for debug
    private void OnDrawGizmosSelected()
    {
        if (attackPoint != null)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(attackPoint.position, attackRange);
        }
    }
}

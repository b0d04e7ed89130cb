/*
 * Keeps a networked player's current and maximum health on the server, replicates both to clients
 * and ends the game when health reaches zero. Damage reaches the server either through
 * TakeDamageServer, called by server code, or through TakeDamage on the local player, which
 * forwards to the CmdReceiveDamage command. Both paths clamp health, ask every client to flash the
 * sprite red and call Die at zero. SyncVar hooks redraw the health bar, which only the local
 * player's instance displays.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

public class HealthSystem1 : NetworkBehaviour
{
    [SyncVar(hook = nameof(OnMaxHealthChanged))]
    public float maxHealth = 1000f;
    [SyncVar(hook = nameof(OnHealthChanged))]
    public float healthAmount = 1000f;

    [SerializeField] public GameObject play;

    [SerializeField] private float knockbackForce = 3f;
    [SerializeField] private SpriteRenderer playerSprite;
    [SerializeField] private float damageFlashDuration = 0.5f;

    [SerializeField] private Image healthBar;
    [SerializeField] private TMP_Text vie;
    [SerializeField] private GameObject canv;

    /// <summary>
    /// Sprite colour captured before any flash and restored when the red flash ends.
    /// </summary>
    private Color originalColor;
    private Rigidbody2D rb;

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        // Captured here and again in OnStartLocalPlayer; for the local player the later capture
        // overwrites this one.
        if (playerSprite != null)
        {
            originalColor = playerSprite.color;
        }
    }

    public override void OnStartLocalPlayer()
    {
        base.OnStartLocalPlayer();
        if (healthBar != null && healthBar.transform.parent != null)
        {
            healthBar.transform.parent.gameObject.SetActive(true);
        }
        else
        {
            Debug.LogWarning($"HealthBar or its parent is null for {name}. UI might not be displayed.");
        }

        if (playerSprite != null)
        {
            originalColor = playerSprite.color;
        }
        else
        {
            Debug.LogWarning($"Player SpriteRenderer not assigned for {name}");
        }

        if (healthBar != null)
        {
            if (vie == null)
            {
                // Falls back to the first TMP_Text under the health bar when none was assigned,
                // since UpdateHealthBar needs both references.
                vie = healthBar.GetComponentInChildren<TMP_Text>();
                if (vie == null)
                {
                    Debug.LogWarning($"TMP_Text 'vie' not found as child of HealthBar for {name}");
                }
            }
        }
        else
        {
            Debug.LogWarning($"HealthBar reference not assigned for {name}");
        }
        UpdateHealthBar();
    }

    private void Update()
    {
        // GetKey is true on every frame the key is held, so a reset command is sent each frame
        // while V stays down.
        if (isLocalPlayer && Input.GetKey(KeyCode.V))
        {
            CmdResetHealth();
        }
    }

    [Command]
    void CmdResetHealth()
    {
        healthAmount = maxHealth;
        Debug.Log($"[Server] {name} health reset to {maxHealth}.");
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
    }

    void OnHealthChanged(float oldHealth, float newHealth)
    {
        Debug.Log($"[Client] Health Change for {name}: Old: {oldHealth}, New: {newHealth}. UI will update.");
        UpdateHealthBar();
    }

    void OnMaxHealthChanged(float oldValue, float newValue)
    {
        Debug.Log($"[Client] MaxHealth changed for {name}: {oldValue} → {newValue}");
        UpdateHealthBar();
    }

    [Server]
    public void TakeDamageServer(float damage, Vector2 damageSourcePosition)
    {
        // The result is kept between 0 and maxHealth: 300 damage at 200 health gives 0 rather than
        // -100.
        healthAmount = Mathf.Clamp(healthAmount - damage, 0, maxHealth);
        Debug.Log($"[Server] {name} took {damage} damage via TakeDamageServer. Current health: {healthAmount}");
        RpcPlayDamageFlash();
        if (healthAmount <= 0)
        {
            Die();
        }
    }

    [ClientRpc]
    void RpcPlayDamageFlash()
    {
        // Runs on each client, so every client flashes its own copy of the sprite for
        // damageFlashDuration seconds.
        StartCoroutine(FlashRedTemporarily());
    }

    private IEnumerator FlashRedTemporarily()
    {
        // With no sprite assigned, the coroutine ends at once without waiting.
        if (playerSprite != null)
        {
            playerSprite.color = Color.red;
            yield return new WaitForSeconds(damageFlashDuration);
            playerSprite.color = originalColor;
        }
    }

    public void TakeDamage(float damage, Vector2 damageSourcePosition)
    {
        // Only the local player's instance sends the command, because Mirror commands need
        // authority by default; other callers only get a warning.
        if (isLocalPlayer)
        {
            CmdReceiveDamage(damage, damageSourcePosition);
        }
        else
        {
            Debug.LogWarning($"Attempted to call TakeDamage on {name} from non-local player. This should be handled by the server or owner.");
        }
    }

    [Command]
    public void CmdReceiveDamage(float damage, Vector2 damageSourcePosition)
    {
        // Mathf.Max stops a negative amount from healing, and the clamp then holds health between
        // 0 and maxHealth.
        healthAmount = Mathf.Clamp(healthAmount - Mathf.Max(damage, 0), 0, maxHealth);
        Debug.Log($"[Server] {name} took {damage} damage via CmdReceiveDamage. Current health: {healthAmount}");

        RpcPlayDamageFlash();

        if (healthAmount <= 0)
        {
            Die();
        }
    }

    private void UpdateHealthBar()
    {
        if (isLocalPlayer)
        {
            if (healthBar != null && vie != null)
            {
                vie.text = $"{healthAmount:F0} / {maxHealth:F0}";
                // Fill is the health fraction: 250 of 1000 fills a quarter of the bar.
                healthBar.fillAmount = healthAmount / maxHealth;
                Debug.Log($"[Client] UI Updated for {name}: Health {healthAmount}/{maxHealth}, Fill {healthBar.fillAmount}");
            }
            else
            {
                Debug.LogWarning($"Health UI references not assigned in Inspector for {name}");
            }
        }
    }

    [Server]
    private void Die()
    {
        Debug.Log($"[Server] {name} has died.");
        // Tells the room to end the game for all players before this object's own teardown.
        if (NetworkRoom.singleton != null)
        {
            NetworkRoom.singleton.TriggerGameOverForAll();
        }
        else
        {
            Debug.LogWarning("No NetworkRoom singleton found.");
        }
        // Destroy(this) removes only this component, not its GameObject; the server then loads the
        // MenuMort scene.
        Destroy(this);
        SceneManager.LoadScene("MenuMort");
    }
}

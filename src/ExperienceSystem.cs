/*
 * Tracks a networked player's experience, level and XP threshold. Level-up rewards are applied on
 * the server, and the values are shown on an on-screen bar. Experience enters through
 * AddExperience on the server, either directly or through commands sent by the local player's
 * client. The three SyncVars then replicate, and each hook redraws the bar through
 * UpdateExperienceBar. Each level-up carries leftover XP forward, scales the threshold and raises
 * stats on the linked PlayerController and HealthSystem1.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Mirror;

public class ExperienceSystem : NetworkBehaviour
{
    /// <summary>
    /// Each hook only logs and redraws the bar, so the three values can arrive in any order and the
    /// bar settles on the latest set.
    /// </summary>
    [SyncVar(hook = nameof(OnExperienceChange))]
    public float xpAmount = 0f;
    [SyncVar(hook = nameof(OnMaxXpChange))]
    public int maxXp = 250;
    [SyncVar(hook = nameof(OnLevelChange))]
    public int currentLevel = 1;

    [SerializeField] private Image experienceBar;
    [SerializeField] private TMP_Text niveau;
    [SerializeField] private TMP_Text progressionxp;
    [SerializeField] private PlayerController player;
    [SerializeField] private HealthSystem1 health;

    /// <summary>
    /// Factor applied to maxXp on every level-up and rounded to an integer, so the starting 250
    /// becomes 325 after the first level.
    /// </summary>
    [SerializeField] private float xpMultiplier = 1.3f;

    private void Update()
    {
        // Debug shortcut: only the local player's instance reacts, and GetKeyDown fires once per
        // press, so each press sends a single command.
        if (isLocalPlayer && Input.GetKeyDown(KeyCode.N))
        {
            CmdLevelUpDebug();
        }
    }

    [Command]
    void CmdLevelUpDebug()
    {
        // Adds exactly enough to pass the threshold by one: with 100 of 250 XP it adds 151,
        // reaching 251, so one level-up leaves 1 XP.
        AddExperience(this.maxXp - this.xpAmount + 1f);
        Debug.Log($"[Server] {name} forced level up via debug key.");
    }

    public override void OnStartLocalPlayer()
    {
        base.OnStartLocalPlayer();
        // The bar's parent holds the experience UI and is switched on here, so the owning client's
        // instance shows it.
        if (experienceBar != null && experienceBar.transform.parent != null)
        {
            experienceBar.transform.parent.gameObject.SetActive(true);
        }
        else
        {
            Debug.LogWarning($"ExperienceBar or its parent is null for {name}. UI might not be displayed.");
        }
        UpdateExperienceBar();
    }

    void OnExperienceChange(float oldXp, float newXp)
    {
        Debug.Log($"[Client] XP Change for {name}: Old: {oldXp}, New: {newXp}. UI will update.");
        UpdateExperienceBar();
    }

    void OnMaxXpChange(int oldMaxXp, int newMaxXp)
    {
        Debug.Log($"[Client] Max XP Change for {name}: Old: {oldMaxXp}, New: {newMaxXp}. UI will update.");
        UpdateExperienceBar();
    }

    void OnLevelChange(int oldLevel, int newLevel)
    {
        Debug.Log($"[Client] Level Change for {name}: Old: {oldLevel}, New: {newLevel}. UI will update.");
        UpdateExperienceBar();
    }

    [Server]
    public void AddExperience(float earnedXp)
    {
        xpAmount += earnedXp;
        Debug.Log($"[Server] Adding {earnedXp} XP to {name}. Current XP: {xpAmount}");

        // A loop rather than a single check lets one large gain cross several levels. Each pass
        // subtracts the current threshold before LevelUp raises it, so the loop stops once the
        // remainder is below the new threshold.
        while (xpAmount >= maxXp)
        {
            LevelUp(xpAmount - maxXp);
        }
    }

    [Command]
    void CmdAddExperience(float amount)
    {
        AddExperience(amount);
    }

    [Server]
    void LevelUp(float remainingXp)
    {
        // The remainder is stored before maxXp grows because the caller computed it against the
        // old threshold.
        currentLevel++;
        xpAmount = remainingXp;
        maxXp = Mathf.RoundToInt(maxXp * xpMultiplier);

        if (player != null)
        {
            player.attackDamage += 5;
            player.speed += 0.05f;
        }
        else
        {
            Debug.LogWarning($"Player reference is null for {name} in LevelUp.");
        }

        if (health != null)
        {
            // maxHealth is raised before healthAmount is set from it, so a level-up also refills
            // health to the new maximum.
            health.maxHealth += 100f;
            health.healthAmount = health.maxHealth;
        }
        else
        {
            Debug.LogWarning($"Health reference is null for {name} in LevelUp.");
        }

        Debug.Log($"[Server] {name} Leveled up to Level {currentLevel}! Next level at {maxXp} XP. Remaining XP: {xpAmount}");
    }

    void UpdateExperienceBar()
    {
        // The server and the owning client each redraw their copy of the bar. When both conditions
        // hold on the same instance, the same fields are written twice with the same values.
        if(isServer)
        {
            Debug.Log("cpourserver");
            if (experienceBar != null && niveau != null && progressionxp != null)
            {
                // xpAmount is a float, so this is float division: 100 of 250 gives a fill of 0.4.
                // A zero threshold yields an empty bar instead of dividing by zero.
                float progress = maxXp > 0 ? xpAmount / maxXp : 0;
                niveau.text = $"Level : {currentLevel}";
                progressionxp.text = $"{xpAmount:F0} / {maxXp}";
                experienceBar.fillAmount = progress;
                Debug.Log($"[Client] UI Updated for {name}: Level {currentLevel}, XP {xpAmount}/{maxXp}, Fill {experienceBar.fillAmount}");
            }
            else
            {
                Debug.LogWarning($"[ExperienceSystem] {name}: Experience UI references not assigned in Inspector for {name}");
            }
        }
        if(isOwned)
        {
            Debug.Log("cpourowner");
            if (experienceBar != null && niveau != null && progressionxp != null)
            {
                float progress = maxXp > 0 ? xpAmount / maxXp : 0;
                niveau.text = $"Level : {currentLevel}";
                progressionxp.text = $"{xpAmount:F0} / {maxXp}";
                experienceBar.fillAmount = progress;
                Debug.Log($"[Client] UI Updated for {name}: Level {currentLevel}, XP {xpAmount}/{maxXp}, Fill {experienceBar.fillAmount}");
            }
            else
            {
                Debug.LogWarning($"[ExperienceSystem] {name}: Experience UI references not assigned in Inspector for {name}");
            }
        }
    }

    public int GetCurrentLevel()
    {
        return currentLevel;
    }

    [Command]
    void CmdGainExperience(float amount)
    {
        AddExperience(amount);
    }

    /// <summary>
    /// Routes a gain to the server. The local player's client sends it as a command, the server
    /// applies it directly, and a call on any other client is dropped with a warning.
    /// </summary>
    public void GainExperience(float amount)
    {
        Debug.Log($"GainExperience called with {amount} for {name}. IsLocalPlayer: {isLocalPlayer}, IsServer: {isServer}");
        if (isLocalPlayer)
        {
            CmdGainExperience(amount);
        }
        else if (isServer)
        {
            AddExperience(amount);
        }
        else
        {
            Debug.LogWarning($"GainExperience called on {name} but not by local player or server. Ignoring. (Client-side call on a non-local player).");
        }
    }
}

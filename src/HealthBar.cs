/*
 * Drives a UI Image fill. Start finds a child Image if none is assigned, shows it and fills it
 * completely, and SetHealth later sets the fill to current over max.
 */
using UnityEngine;
using UnityEngine.UI;
using Mirror;

public class HealthBar : NetworkBehaviour
{
    [SerializeField] private Image health;
    [SerializeField] private MeleeEnemy meleeEnemy;

    void Start()
    {
        // If not auto-assigned, search in children
        if (health == null)
        {
            health = GetComponentInChildren<Image>();
            Debug.Log(health ? "HealthBar found!" : "HealthBar missing!");
        }

        // Initialize the health bar to full
        health?.gameObject.SetActive(true);
        SetHealth(100, 100);
    }

    public void SetHealth(float current, float max)
    {
        if (health != null)
        {
            // The fill is the ratio of current to max; for example, 30 of 120 gives 0.25.
            health.fillAmount = current / max;
        }
    }
}

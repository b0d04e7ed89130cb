/*
 * Each frame, sets the bar's fill to the assigned enemy's current health over its maximum; for
 * example, 50 of 200 gives 0.25.
 */
using UnityEngine;
using UnityEngine.UI;

public class Healthenemy : MonoBehaviour
{
    [SerializeField] public BaseEnemy enemy;
    [SerializeField] public Image healthBar;

    // Update is called once per frame
    void Update()
    {
        if(healthBar != null)
        healthBar.fillAmount = enemy.currentHealth / enemy.maxHealth;
    }
}

/*
 * Scene-wide boss health bar reached through the static Instance, set by whichever object wakes
 * last. It starts hidden and is shown by changing alpha.
 */
using UnityEngine;
using UnityEngine.UI;

public class BossHealthUI : MonoBehaviour
{
    public static BossHealthUI Instance;

    [SerializeField] private Slider bossHealthSlider;
    [SerializeField] private CanvasGroup canvasGroup;

    void Awake()
    {
        Instance = this;
        Hide();
    }

    public void SetHealth(float current, float max)
    {
        // The slider shows current over max, so 250 of 1000 gives 0.25.
        bossHealthSlider.value = current / max;
    }

    public void Show()
    {
        canvasGroup.alpha = 1f;
    }

    public void Hide()
    {
        canvasGroup.alpha = 0f;
    }
}

/*
 * Swaps the car display for the daily-reward spin whenever a reward is ready and no caller is
 * forcing the car. Update polls readiness every frame, animating the swap in or out, while
 * OnEnable switches instantly. m_showingSpin tracks which view is active and keeps the context
 * button's spin flag in step.
 */
using UnityEngine;

public class UIShowFreeSpin : MonoBehaviour
{
    [SerializeField] private UISwitchCars m_carSwitcher;
    [SerializeField] private UIContextualButton m_contextButton;

    private bool m_showingSpin;
    private bool m_forceShowCar;

    private void OnEnable()
    {
        if (Bootstrap.Instance == null)
            return;
        
        if (Bootstrap.Instance.DailyRewardManager.NextRewardReadyNow && !m_showingSpin && !m_forceShowCar)
        {
            m_carSwitcher.InstantGiftEnable();
            m_showingSpin = true;
            m_contextButton.m_showSpinButton = true;
        }
    }

    private void Update()
    {
        if (Bootstrap.Instance == null)
            return;

        if (Bootstrap.Instance.DailyRewardManager.NextRewardReadyNow && !m_showingSpin && !m_forceShowCar)
        {
            m_carSwitcher.SwitchGift(true);
            m_showingSpin = true;
            m_contextButton.m_showSpinButton = true;
        }

        // Reverts once the reward is no longer ready, for example after it has been claimed.
        if (!Bootstrap.Instance.DailyRewardManager.NextRewardReadyNow && m_showingSpin)
        {
            m_carSwitcher.SwitchGift(false);
            m_showingSpin = false;
            m_contextButton.m_showSpinButton = false;
        }

        // A force set while the spin is showing switches back to the car on the next frame.
        if (m_showingSpin && m_forceShowCar)
        {
            m_carSwitcher.SwitchGift(false);
            m_showingSpin = false;
            m_contextButton.m_showSpinButton = false;
        }

    }

    public void ForceShowCar(bool force)
    {
        m_forceShowCar = force;
    }

    public void InstantCarShow()
    {
        m_showingSpin = false;
        m_carSwitcher.InstantCarShow();
        m_contextButton.m_showSpinButton = false;
    }
}

/*
 * Drives one head-start offer button. On enable it resets the button to its unselected look, shows
 * the price, and disables the button when the player's CN balance can't cover it. For the weapon
 * reward it picks one of four weapons once, then shows that weapon's mesh and heading and keeps
 * the ID sent with the reward. Select either pays in CN and grants the reward at once, or plays a
 * rewarded video whose callback grants it; both paths end in VisualSelect.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIHeadStartButton : MonoBehaviour
{
    [SerializeField] private Text m_priceText = null;
    [SerializeField] private Text m_heading = null;
    [SerializeField] private Button3D m_button = null;

    [SerializeField] private GameObject m_tick = null;
    [SerializeField] private GameObject m_highlight = null;
    [SerializeField] private GameObject m_price = null;

    /// <summary>
    /// Which head-start reward this button offers; it picks the price, the ad placement and whether
    /// the weapon roll runs.
    /// </summary>
    [SerializeField] private PlayfabManager.HeadStartRewards m_reward;

    [SerializeField] private GameObject[] m_weaponMeshes = null;

    [SerializeField] private Text m_selectedTotalText = null;

    [SerializeField] private MenuController m_controller = null;

    private int m_randomWeapon;
    /// <summary>
    /// Stays 0 for non-weapon rewards, so "0" is sent as the reward data string then.
    /// </summary>
    private uint m_weaponID = 0;

    /// <summary>
    /// Set after the first weapon roll, so re-enabling the button keeps the same weapon instead of
    /// rolling again.
    /// </summary>
    private bool m_randomised = false;

    void OnEnable()
    {
        // While the aspect is changing the reset is skipped, leaving the current visual state and
        // any selection untouched.
        if (m_controller.IsAspectChanging)
            return;

        m_price.SetActive(true);
        m_tick.SetActive(false);
        m_highlight.SetActive(false);
        m_button.isDisabled = false;

        if (m_priceText != null)
        {
            m_priceText.text = Bootstrap.Instance.PlayfabManager.PriceForHeadstart(m_reward).ToString();
            // A price above the CN balance disables the button; a price of 0 never does, and that
            // is the video-funded case in Select.
            if (Bootstrap.Instance.PlayfabManager.PriceForHeadstart(m_reward) > Bootstrap.Instance.PlayfabManager.GetCurrency("CN"))
                m_button.isDisabled = true;
        }
        if (m_reward == PlayfabManager.HeadStartRewards.Weapon && !m_randomised)
        {
            for (int i = 0; i < m_weaponMeshes.Length; ++i)
                m_weaponMeshes[i].SetActive(false);

            // The int overload of Random.Range excludes the max, so this yields 0 to 3, one per
            // case below, and it indexes the mesh array directly.
            m_randomWeapon = UnityEngine.Random.Range(0, 4);
            m_weaponMeshes[m_randomWeapon].SetActive(true);
            switch (m_randomWeapon)
            {
                case 0:
                    m_heading.text = string.Format(I2.Loc.ScriptLocalization.Get("Start with Weapon"), I2.Loc.ScriptLocalization.Get("Rockits"));
                    m_weaponID = 675734480;
                    break;
                case 1:
                    m_heading.text = string.Format(I2.Loc.ScriptLocalization.Get("Start with Weapon"), I2.Loc.ScriptLocalization.Get("Blaster"));
                    m_weaponID = 1953399378;
                    break;
                case 2:
                    m_heading.text = string.Format(I2.Loc.ScriptLocalization.Get("Start with Weapon"), I2.Loc.ScriptLocalization.Get("Laser"));
                    m_weaponID = 1653779300;
                    break;
                case 3:
                    m_heading.text = string.Format(I2.Loc.ScriptLocalization.Get("Start with Weapon"), I2.Loc.ScriptLocalization.Get("Peashooter"));
                    m_weaponID = 2770249735;
                    break;
            }
            m_randomised = true;
        }
        // A shield already held is shown as selected again, because the reset above cleared its
        // tick and highlight.
        if (m_reward == PlayfabManager.HeadStartRewards.Shield && Bootstrap.Instance.PlayfabManager.HeadStartHaveShield)
            VisualSelect();
    }

    public void Select()
    {
        // A nonzero price is taken from CN straight away; a zero price means the reward is earned
        // by watching a video instead.
        if (Bootstrap.Instance.PlayfabManager.PriceForHeadstart(m_reward) != 0)
        {
            Bootstrap.Instance.PlayfabManager.AddCurrency("CN", -Bootstrap.Instance.PlayfabManager.PriceForHeadstart(m_reward));
            Bootstrap.Instance.PlayfabManager.AddHeadStartReward(m_reward, m_weaponID.ToString());
            VisualSelect();
        }
        else
        {
            Bootstrap.Instance.AdManager.ShowRewardedVideoAd(Bootstrap.Instance.PlayfabManager.PlacementForHeadstart(m_reward), AdCallback);
        }
    }

    private void VisualSelect()
    {
        m_price.SetActive(false);
        m_tick.SetActive(true);
        m_highlight.SetActive(true);
        m_button.isDisabled = true;
        // The text shows the total count of head starts requested, so selecting any button
        // refreshes it.
        m_selectedTotalText.text = I2.Loc.ScriptLocalization.GetFormat("Head Start Status", Bootstrap.Instance.PlayfabManager.HeadStartsRequested);
    }

    public void AdCallback(bool success)
    {
        // A failed or skipped video grants nothing and leaves the button selectable.
        if (success)
        {
            Bootstrap.Instance.PlayfabManager.AddHeadStartReward(m_reward, m_weaponID.ToString());
            VisualSelect();
        }    
    }
}

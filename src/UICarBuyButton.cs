/*
 * Shows a purchasable category as locked or unlocked and animates progress toward unlocking it. On
 * enable it compares the progress last displayed with the current bought and required counts; that
 * progress is kept per item in a static map shared by all instances. When there is something new
 * to show, it sends an unlock or level-up request to the unlock manager. TickupProgressBar and
 * AnimatePadlockRemoval play those animations as coroutines on the menu controller, and set flags
 * that make OnEnable leave the display alone while they run. An optional previous requirement
 * chains unlocks: while it is locked, this button stays locked and counts zero progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UICarBuyButton : MonoBehaviour
{
    [SerializeField]
    private bool m_debugUnlocked;

    [SerializeField]
    private Button3D m_button3D;
    [SerializeField]
    private Image m_priceBacking;
    [SerializeField]
    private Image m_currencyIcon;

    [SerializeField]
    private Color m_unlockedPriceColor;
    [SerializeField]
    private Text m_priceText;
    [SerializeField]
    private GameObject m_lock;
    [SerializeField]
    private Text m_headingText;
    [SerializeField]
    private GameObject m_schwing;

    [Header("RaritySetUp")]
    [SerializeField]
    private Color m_lockedColour;
    [SerializeField]
    private Image[] m_rarityBackings;
    [SerializeField]
    private Text[] m_rarityTexts;
    [SerializeField]
    private Color m_greyOut;
    [SerializeField]
    [Header("ColorHeader")]
    private bool m_greyOutHeading = true;

    private Color m_unlockedColor;
    [SerializeField]
    private Image[] m_HeaderItems;

    [Header("UnlockSteps")]
    [SerializeField]
    private GameObject m_unlockedDescription;
    [SerializeField]
    private GameObject m_lockedDescription;
    [SerializeField]
    private string m_prevTierColour;
    [SerializeField]
    private string m_prevTierStringID;
    [SerializeField]
    private Text m_unlockText;
    [SerializeField]
    private Text m_progressText;
    [SerializeField]
    private Image m_progressBar;
    [SerializeField]
    private UICarBuyButton m_previousRequirement;
    [SerializeField]
    private UIGetPrice.ItemID m_itemID;
    public UIGetPrice.ItemID ItemID { get { return m_itemID; } }

    [SerializeField]
    private UICategoryUnlockManager m_unlockManager;

    [SerializeField]
    public int m_sortOrder;

    [SerializeField]
    private MenuController m_controller;

    private List<Material> m_rarityMaterials = new List<Material>();

    private bool m_firstView = true;
    /// <summary>
    /// Last progress value displayed per item ID. It is static, so it survives disable and
    /// re-enable and is shared by every button with that ID; a missing key means the first-view
    /// path runs.
    /// </summary>
    private static Dictionary<UIGetPrice.ItemID, int> m_currentProgress = new Dictionary<UIGetPrice.ItemID, int>();


    private void OnDestroy()
    {
        // Dropping the entry sends the next instance for this item through the first-view path
        // again.
        m_currentProgress.Remove(m_itemID);
    }

    private void OnEnable()
    {
        if (Bootstrap.Instance == null) { return; }
        // Returning while an animation, aspect change or request is in progress keeps OnEnable
        // from resetting the bar, padlock or remembered progress mid-sequence.
        if (m_controller != null && m_controller.IsAspectChanging || IsTickingUp || IsRemovingPadlock || UnlockRequested || IsLevelUpRequested) { return; }

        m_barFillPFX.gameObject.SetActive(false);


        // Materials and the header colour are captured once, on the first enable.
        // SetUnlocked(true) restores them after the locked branch clears the materials, and it
        // indexes this list in step with m_rarityBackings.
        if (m_rarityMaterials.Count == 0)
        {
            foreach (Image img in m_rarityBackings)
            {
                m_rarityMaterials.Add(img.material);
            }
            m_unlockedColor = m_HeaderItems[0].color;
        }

        m_firstView = !m_currentProgress.ContainsKey(m_itemID);

        // The racing category keeps its own last-seen bought count in PlayerPrefs. With no
        // missions finished it always takes the generic first-view path.
        if(m_itemID == UIGetPrice.ItemID.CHESTCARRaceV3)
        {
            if(Bootstrap.Instance.PlayfabManager.MissionsFinished == 0)
            {
                m_firstView = true;
            }
            else if (!PlayerPrefs.HasKey("SeenMissionRaceUnlock"))
            {
                // First visit after missions have started: progress shows from 0 and the current
                // bought count is stored as the seen value.
                m_firstView = false;
                m_currentProgress[m_itemID] = 0;
                m_previousUnlockProgress = 0;
                PlayerPrefs.SetInt("SeenMissionRaceUnlock", Bootstrap.Instance.PlayfabManager.BoughtFromCategory(m_itemID));
                m_progressText.text = string.Format(I2.Loc.ScriptLocalization.Get("Unlock Requirement Progress"),
                    (Bootstrap.Instance.PlayfabManager.RequiredForCategory(m_itemID) - m_previousUnlockProgress));
                m_progressBar.fillAmount = (float)m_previousUnlockProgress / Bootstrap.Instance.PlayfabManager.RequiredForCategory(m_itemID);
            }
            else
            {
                m_previousUnlockProgress = PlayerPrefs.GetInt("SeenMissionRaceUnlock");
                // Progress has grown since the stored count: the bar starts from the stored value
                // and the stored value moves up to the current count. If the stored value was
                // below a requirement that is now met, the pending-unlock key is written. For
                // example, stored 2, bought 4, required 3 shows 1 remaining and sets the key.
                if (m_previousUnlockProgress < Bootstrap.Instance.PlayfabManager.BoughtFromCategory(m_itemID))
                {
                    m_progressText.text = string.Format(I2.Loc.ScriptLocalization.Get("Unlock Requirement Progress"),
                        (Bootstrap.Instance.PlayfabManager.RequiredForCategory(m_itemID) - m_previousUnlockProgress));
                    m_progressBar.fillAmount = (float)m_previousUnlockProgress / Bootstrap.Instance.PlayfabManager.RequiredForCategory(m_itemID);
                    m_currentProgress[m_itemID] = m_previousUnlockProgress;
                    PlayerPrefs.SetInt("SeenMissionRaceUnlock", Bootstrap.Instance.PlayfabManager.BoughtFromCategory(m_itemID));

                    if (m_previousUnlockProgress < Bootstrap.Instance.PlayfabManager.RequiredForCategory(UIGetPrice.ItemID.CHESTCARRaceV3) && Bootstrap.Instance.PlayfabManager.HasCategoryRequirement(UIGetPrice.ItemID.CHESTCARRaceV3)) { PlayerPrefs.SetInt("UnlockCat_" + UIGetPrice.ItemID.CHESTCARRaceV3, 1); }
                    m_firstView = false;
                }
                else
                {
                    // Nothing new since the stored count, so the generic first-view path decides
                    // the display.
                    m_firstView = true;
                }
            }
        }

        if (m_firstView)
        {
            if (UnlockPending)
            {
                // Starting one short of the requirement, for example 4 of 5, leaves a final step
                // for the unlock sequence to fill.
                m_previousUnlockProgress = Bootstrap.Instance.PlayfabManager.RequiredForCategory(m_itemID) - 1;
                RequestUnlockSequence();
            }
            else if (!IsUnlocked())
            {
                m_previousUnlockProgress = Bootstrap.Instance.PlayfabManager.BoughtFromCategory(m_itemID);

                // While the previous tier is locked, none of this category's purchases count.
                if(m_previousRequirement != null && !m_previousRequirement.IsUnlocked())
                {
                    m_previousUnlockProgress = 0;
                }

                // With m_alwaysShowOnce, a category whose single purchase has not been marked seen
                // is replayed from 0 as a level-up; AnimateProgressBar writes the seen key when it
                // finishes.
                if (m_alwaysShowOnce && Bootstrap.Instance.PlayfabManager.BoughtFromCategory(m_itemID) == 1 && !PlayerPrefs.HasKey("CategorySeen_" + m_itemID))
                {
                    m_previousUnlockProgress = 0;
                    RequestLevelUpSequence();
                }
            }
            else
            {
                // Already unlocked, so the remembered progress is the full requirement.
                m_previousUnlockProgress = Bootstrap.Instance.PlayfabManager.RequiredForCategory(m_itemID);
            }
            
            m_currentProgress[m_itemID] = m_previousUnlockProgress;
        }
        else
        {
            // Later views compare the remembered value with the bought count capped at the
            // requirement. For example, remembered 2, bought 7, required 5 gives finalBought 5 and
            // a level-up from 2 to 5. A pending unlock is checked first and takes priority.
            m_previousUnlockProgress = m_currentProgress[m_itemID];
            int finalBought = Mathf.Min(Bootstrap.Instance.PlayfabManager.BoughtFromCategory(m_itemID), Bootstrap.Instance.PlayfabManager.RequiredForCategory(m_itemID));
            if (m_previousRequirement != null && !m_previousRequirement.IsUnlocked())
            {
                finalBought = 0;
            }
            if (UnlockPending)
            {
                RequestUnlockSequence();
            } else if (m_previousUnlockProgress < finalBought)
            {
                RequestLevelUpSequence();
            }

        }

        // UnlockRequested is read after the request calls above, so a just-requested unlock shows
        // the locked look with the bar at the remembered value.
        if (!UnlockRequested)
        {
            SetUnlocked(IsUnlocked() || m_debugUnlocked);
        }
        else
        {
            if (m_firstView)
            {
                // For example, required 5 and remembered 4 pass 1 as the remaining count.
                m_progressText.text = string.Format(I2.Loc.ScriptLocalization.Get("Unlock Requirement Progress"),
                    (Bootstrap.Instance.PlayfabManager.RequiredForCategory(m_itemID) - m_previousUnlockProgress));
                m_progressBar.fillAmount = (float)m_previousUnlockProgress / Bootstrap.Instance.PlayfabManager.RequiredForCategory(m_itemID);
            }

            SetUnlocked(false);
        }

        // Clearing the flag limits SetUnlocked's progress update to calls made from inside
        // OnEnable.
        m_firstView = false;
    }

    [SerializeField]
    private RectTransform m_spotlightCenter;

    public RectTransform SpotlightCenter
    {
        get
        {
            return m_spotlightCenter;
        }
    }

    [SerializeField]
    private Transform m_barFillPFX;
    private int m_previousUnlockProgress;
    [SerializeField]
    [MasterAudioBusGroup("Menu")]
    private MasterAudioLink m_barFillSFX;


    [Header("Padlock Animation")]
    [SerializeField]
    private Image m_overlay;
    [SerializeField]
    private Transform m_padlockItem;
    public Transform PadlockItem { get { return m_padlockItem; } }
    [SerializeField]
    private Transform m_padlockEffectsNode;
    [SerializeField]
    private GameObject m_padlockPreGlow;
    [SerializeField]
    private GameObject m_padlockExplode;
    [SerializeField]
    [MasterAudioBusGroup("Menu")]
    private MasterAudioLink m_explodePreGlowSFX;
    [SerializeField]
    [MasterAudioBusGroup("Menu")]
    private  MasterAudioLink m_padlockExplodeSFX;
    [SerializeField]
    private UICameraShakeable m_cam;
    [SerializeField]
    private ForceEffect m_cameraShake;
    [SerializeField]
    private bool m_alwaysShowOnce;

    public void RequestUnlockSequence()
    {
        m_unlockManager.RequestUnlock(this);
    }

    private void RequestLevelUpSequence()
    {
        m_unlockManager.RequestLevelUpSequence(this);
    }

    /// <summary>
    /// The pending flag is only the presence of a per-item PlayerPrefs key, so it persists across
    /// sessions until RemovePadlock deletes it.
    /// </summary>
    public bool UnlockPending
    {
        get
        {
            return PlayerPrefs.HasKey("UnlockCat_" + m_itemID);
        }
    }

    public bool UnlockRequested
    {
        get
        {
            return m_unlockManager.IsUnlockRequested(this);
        }
    }

    public bool IsLevelUpRequested
    {
        get
        {
            return m_unlockManager.IsLevelUpRequested(this);
        }
    }


    /// <summary>
    /// Without the bootstrap, everything counts as unlocked. Otherwise every previous tier in the
    /// chain must be unlocked, checked recursively, before this item's own requirement check
    /// counts.
    /// </summary>
    public bool IsUnlocked()
    {
        if (Bootstrap.Instance == null) { return true; }
        if (m_previousRequirement != null && !m_previousRequirement.IsUnlocked())
        {
            return false;
        }
        return Bootstrap.Instance.PlayfabManager.HasCategoryRequirement(m_itemID);
    }

    /// <summary>
    /// Applies the locked or unlocked look; like IsUnlocked, it does nothing without the bootstrap.
    /// </summary>
    public void SetUnlocked(bool isUnlocked)
    {
        if (Bootstrap.Instance == null) { return; }
        if (isUnlocked)
        {
            m_button3D.isDisabled = false;
            m_priceBacking.color = m_unlockedPriceColor;
            m_priceText.color = Color.white;
            m_currencyIcon.color = Color.white;
            m_lock.SetActive(false);
            m_schwing.SetActive(true);
            m_unlockedDescription.SetActive(true);
            m_lockedDescription.SetActive(false);
            for (int i = 0; i < m_rarityBackings.Length; i++)
            {
                m_rarityBackings[i].material = m_rarityMaterials[i];
                m_rarityBackings[i].color = Color.white;
            }
            foreach (Text t in m_rarityTexts)
            {
                t.color = Color.white;
            }
            foreach (Image img in m_HeaderItems)
            {
                img.color = m_unlockedColor;
            }
        }
        else
        {
            m_button3D.isDisabled = true;
            m_priceBacking.color = new Color(0.55f, 0.55f, 0.55f, 1f);
            m_priceText.color = m_lockedColour;
            m_currencyIcon.color = new Color(1f, 1f, 1f, 0.5f);
            m_lock.SetActive(true);
            m_schwing.SetActive(false);
            m_unlockedDescription.SetActive(false);
            m_lockedDescription.SetActive(true);

            // bought only feeds the first-view progress text at the end of this branch.
            int bought = Bootstrap.Instance.PlayfabManager.BoughtFromCategory(m_itemID);

            if (m_previousRequirement != null && !m_previousRequirement.IsUnlocked())
            {
                bought = 0;
            }
            // Same replay-from-zero rule as in OnEnable, so the first-view bar matches where the
            // level-up animation starts.
            if (m_alwaysShowOnce && Bootstrap.Instance.PlayfabManager.BoughtFromCategory(m_itemID) == 1 && !PlayerPrefs.HasKey("CategorySeen_" + m_itemID))
            {
                bought = 0;
            }

            // Wraps the localized previous-tier name in a rich-text colour tag built from the
            // serialized hex string; the racing message takes only the required count.
            string col = "<color='#" + m_prevTierColour + "'>" +
                I2.Loc.ScriptLocalization.Get(m_prevTierStringID) + "</color>";
            if (m_itemID != UIGetPrice.ItemID.CHESTCARRaceV3)
            {
                m_unlockText.text = string.Format(I2.Loc.ScriptLocalization.Get("Unlock Requirement"),
                    Bootstrap.Instance.PlayfabManager.RequiredForCategory(m_itemID), col);
            }
            else
            {
                m_unlockText.text = string.Format(I2.Loc.ScriptLocalization.Get("Racing Unlock Requirement"),
                    Bootstrap.Instance.PlayfabManager.RequiredForCategory(m_itemID));
            }

            for (int i = 0; i < m_rarityBackings.Length; i++)
            {
                m_rarityBackings[i].material = null;
                // Each backing is a step darker than the one before it: grey 0.5, 0.45, 0.4 for
                // indices 0, 1, 2.
                m_rarityBackings[i].color = new Color(0.5f - (i * 0.05f), 0.5f - (i * 0.05f), 0.5f - (i * 0.05f));
            }
            foreach (Text t in m_rarityTexts)
            {
                t.color = m_lockedColour;
            }

            if (m_greyOutHeading)
            {
                foreach (Image img in m_HeaderItems)
                {
                    img.color = m_greyOut;
                }
            }

            // Only the view built inside OnEnable writes progress here; a pending unlock keeps the
            // value OnEnable chose.
            if (m_firstView && !UnlockPending) 
            {
                m_progressText.text = string.Format(I2.Loc.ScriptLocalization.Get("Unlock Requirement Progress"),
                    (Bootstrap.Instance.PlayfabManager.RequiredForCategory(m_itemID) - bought));
                // For example, 3 bought of 5 required shows 2 remaining and a fill of 0.6.
                m_progressBar.fillAmount = (float)bought / Bootstrap.Instance.PlayfabManager.RequiredForCategory(m_itemID);
            }
        }
        m_headingText.color = Color.white;
    }

    [SerializeField]
    [Header("Bar Animation")]
    private float m_progressBarAnimateTime = 1f;
    [SerializeField]
    private AnimationCurve m_progressBarAnimateCurve;

    public void TickupProgressBar()
    {
        // The coroutine runs on the controller's MonoBehaviour rather than this button. Its target
        // is the bought count capped at the requirement.
        m_controller.StartCoroutine(AnimateProgressBar(m_previousUnlockProgress, Mathf.Min(Bootstrap.Instance.PlayfabManager.RequiredForCategory(m_itemID), Bootstrap.Instance.PlayfabManager.BoughtFromCategory(m_itemID))));
    }

    private bool m_tickingUp;
    public bool IsTickingUp
    {
        get
        {
            return m_tickingUp;
        }
    }

    private IEnumerator AnimateProgressBar(float start, float end)
    {
        m_tickingUp = true;
        float timer = 0f;
        // Both ends are fractions of the requirement, so progress from 2 to 4 of 5 animates the
        // fill from 0.4 to 0.8.
        float startFactor = start / Bootstrap.Instance.PlayfabManager.RequiredForCategory(m_itemID);
        float destFactor = end / Bootstrap.Instance.PlayfabManager.RequiredForCategory(m_itemID);

        m_barFillPFX.gameObject.SetActive(true);
        Color c;
        ColorUtility.TryParseHtmlString("#" + m_prevTierColour, out c);
        m_barFillPFX.GetComponent<ParticleSystem>().startColor = Color.Lerp(Color.black, c, 0.5f);
        m_barFillSFX.Play();

        // The remembered progress is committed before the animation runs, so a later enable
        // compares against the new value instead of replaying the tick-up. While the previous tier
        // is locked, the full requirement is recorded.
        m_previousUnlockProgress = Bootstrap.Instance.PlayfabManager.BoughtFromCategory(m_itemID);
        if (m_previousRequirement != null && !m_previousRequirement.IsUnlocked())
        {
            m_previousUnlockProgress = Bootstrap.Instance.PlayfabManager.RequiredForCategory(m_itemID);
        }
        m_currentProgress[m_itemID] = m_previousUnlockProgress;

        m_progressText.text = string.Format(I2.Loc.ScriptLocalization.Get("Unlock Requirement Progress"),
            (Bootstrap.Instance.PlayfabManager.RequiredForCategory(m_itemID) - Mathf.Min(Bootstrap.Instance.PlayfabManager.RequiredForCategory(m_itemID), Bootstrap.Instance.PlayfabManager.BoughtFromCategory(m_itemID))));
        while (timer < m_progressBarAnimateTime)
        {
            // LerpUnclamped lets a curve that rises above 1 briefly overshoot the target fill.
            m_progressBar.fillAmount = Mathf.LerpUnclamped(startFactor, destFactor, m_progressBarAnimateCurve.Evaluate(timer / m_progressBarAnimateTime));

            // Places the particles at the fill edge, measured from the bar's centre: a fill of 0.8
            // on a 200-wide bar gives x = 60.
            float fillX = (-0.5f + m_progressBar.fillAmount) * m_progressBar.rectTransform.rect.width;
            m_barFillPFX.localPosition = new Vector3(fillX, 0f, -10f);

            timer += Time.deltaTime;
            // The remaining count follows the animated fill, truncated: with 5 required and a fill
            // of 0.5 it shows 5 - 2 = 3.
            m_progressText.text = string.Format(I2.Loc.ScriptLocalization.Get("Unlock Requirement Progress"),
                (Bootstrap.Instance.PlayfabManager.RequiredForCategory(m_itemID) - (int)(m_progressBar.fillAmount * Bootstrap.Instance.PlayfabManager.RequiredForCategory(m_itemID))),
                Bootstrap.Instance.PlayfabManager.BoughtFromCategory(m_itemID));
            yield return null;

        }

        // The final text uses the capped bought count, so an overshooting curve cannot leave a
        // wrong number behind.
        m_progressText.text = string.Format(I2.Loc.ScriptLocalization.Get("Unlock Requirement Progress"),
            (Bootstrap.Instance.PlayfabManager.RequiredForCategory(m_itemID) - Mathf.Min(Bootstrap.Instance.PlayfabManager.RequiredForCategory(m_itemID), Bootstrap.Instance.PlayfabManager.BoughtFromCategory(m_itemID))));

        m_barFillPFX.GetComponent<ParticleSystem>().Stop();
        m_barFillPFX.GetComponentInChildren<ParticleSystem>().Stop();
        // Snaps to the exact target after the timed loop.
        m_progressBar.fillAmount = destFactor;
        yield return new WaitForSeconds(0.3f);

        // Marks the m_alwaysShowOnce replay as seen, so OnEnable and SetUnlocked stop resetting
        // the first purchase to zero.
        if (m_alwaysShowOnce && Bootstrap.Instance.PlayfabManager.BoughtFromCategory(m_itemID) == 1 && !PlayerPrefs.HasKey("CategorySeen_" + m_itemID))
        {
            PlayerPrefs.SetInt("CategorySeen_" + m_itemID, 1);
        }
        // Clearing the flag lets OnEnable refresh this button again.
        m_tickingUp = false;
    }

    public void AnimatePadlockRemoval()
    {
        // Like the bar animation, the padlock coroutine runs on the controller.
        m_controller.StartCoroutine(RemovePadlock());
    }

    private bool m_removingPadlock;
    public bool IsRemovingPadlock
    {
        get
        {
            return m_removingPadlock;
        }
    }

    private IEnumerator RemovePadlock()
    {
        // Sequence: 1.5 s of glow, then the explosion with camera shake, the unlocked look and
        // removal of the pending key, then a 0.6 s overlay fade. The flag clears before the final
        // 0.5 s wait that destroys both effect objects.
        m_removingPadlock = true;

        GameObject pfx1 = Instantiate(m_padlockPreGlow, m_padlockEffectsNode.position, Quaternion.identity, m_padlockEffectsNode);
        m_explodePreGlowSFX.Play();
        yield return new WaitForSeconds(1.5f);
        GameObject pfx2 = Instantiate(m_padlockExplode, m_padlockEffectsNode.position, Quaternion.identity, m_padlockEffectsNode);
        m_padlockExplodeSFX.Play();

        m_cam.ApplyForceEffect(m_cameraShake, 1f);
        SetUnlocked(true);
        // Deleting the key ends UnlockPending, so later enables no longer request this unlock.
        PlayerPrefs.DeleteKey("UnlockCat_" + m_itemID);

        m_overlay.gameObject.SetActive(true);
        float timer = 0f;
        while (timer < 0.6f)
        {
            // Pale yellow overlay whose alpha fades from 1 to 0, for example 0.5 at 0.3 s.
            m_overlay.color = new Color(1f, 1f, 0.7f, Mathf.Lerp(1f, 0f, timer / 0.6f));
            timer += Time.deltaTime;
            yield return null;
        }
        m_overlay.gameObject.SetActive(false);

        m_removingPadlock = false;
        yield return new WaitForSeconds(0.5f);

        Destroy(pfx1);
        Destroy(pfx2);
    }
}

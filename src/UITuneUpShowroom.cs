/*
 * Drives the tune-up showroom. On enable it rebuilds a display car from the current garage car and
 * lays out its perk slots. TuneUp checks the price, sends the upgrade request and starts the
 * reveal sequence. The server callback PurchaseResult only sets two flags, which TuneUpSequence
 * polls after sliding the menu away. On failure the sequence restores the layout; on success it
 * spins the car, rebuilds the perk slots and hands off to the car view screen. m_preGlowLocation
 * carries the targeted empty slot from before the upgrade into the effects after it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class UITuneUpShowroom : MonoBehaviour
{
    /// <summary>
    /// Display car; each enable destroys it and replaces it with a fresh clone of m_prefab under
    /// the same parent.
    /// </summary>
    [SerializeField] private Car m_car;
    [SerializeField] private Car m_prefab;

    [Header("Perk Slots")]
    [SerializeField] private GameObject m_perk;
    [SerializeField] private GameObject m_emptyPerk;
    /// <summary>
    /// Indexed by perk count, so it needs an entry for each count the car reaches, from 1 upwards.
    /// </summary>
    [SerializeField] private RarityProperties[] m_rareProps;

    [Header("Sequence")]
    [SerializeField] private Transform m_menu;
    [SerializeField] private Transform m_carHolder;
    [SerializeField] private AnimationCurve m_carSpinCurve;
    [SerializeField] private float m_spinUpTime;
    [SerializeField] private float m_spinUpAmount;
    [SerializeField] private CarRotationUI m_carRotator;
    [SerializeField] private GameObject m_loadingSwirl;
    [SerializeField] private UICameraShakeable m_cam;
    [SerializeField] private ForceEffect m_forceEffect;
    [SerializeField] private float m_moveMenuTime;
    [SerializeField] private AnimationCurve m_moveMenuCurve;
    [SerializeField] private UIYourCarScreen m_viewCarMenu;
    [SerializeField] private MenuController m_menuController;
    [SerializeField] private Vector3 m_attributesStartPos;
    [SerializeField] private Vector3 m_attributesEndPos;
    [SerializeField] private Transform m_attributes;

    [Header("Particles")]
    [SerializeField] private GameObject m_finalParticles;
    [SerializeField] private Transform m_PFXNode;
    [SerializeField] private GameObject m_preGlowPFX;
    [SerializeField] private GameObject m_unlockPFX;
    /// <summary>
    /// Transform of the empty slot the upgrade will fill; set by SetUpPerks and read by the glow
    /// and unlock effects in TuneUpSequence.
    /// </summary>
    private Transform m_preGlowLocation;

    [Header("Error Handling")]
    [SerializeField] private UIBlockingMessageManager m_messageManager;
    [SerializeField] private UIMenuGenericMessagePopUp m_errorMessage;

    [Header("Audio Links")]
    [SerializeField, MasterAudioBusGroup(new string[] { "Menu" })] private MasterAudioLink m_introAudioLink;
    [SerializeField, MasterAudioBusGroup(new string[] { "Menu" })] private MasterAudioLink m_boxExplodeAudioLink;
    [SerializeField, MasterAudioBusGroup(new string[] { "Menu" })] private MasterAudioLink m_boxGodRayAudioLink;

    /// <summary>
    /// Written by the PurchaseResult callback and polled by TuneUpSequence; m_gotServerResult is
    /// cleared on enable and after a failed upgrade, so a later attempt waits for its own reply.
    /// </summary>
    private bool m_gotServerResult;
    private bool m_upgradeSuccess;

    /// <summary>
    /// Every slot clone SetUpPerks has made, kept so the next rebuild destroys them before creating
    /// new ones; the templates m_perk and m_emptyPerk themselves are not added.
    /// </summary>
    private List<GameObject> m_tags = new List<GameObject>();

    private void OnEnable()
    {
        // Reset the flag and every transform the sequence moves, so a reopened showroom starts
        // from the resting layout.
        m_gotServerResult = false;
        m_attributes.localPosition = m_attributesStartPos;
        m_menu.localPosition = Vector3.zero;
        m_carHolder.localRotation = Quaternion.identity;
        m_carRotator.enabled = true;
        // Cleared so the next SetUpPerks picks the glow slot afresh for the current car.
        m_preGlowLocation = null;

        // Only rebuilds when a display car exists and Bootstrap is loaded; otherwise the old car
        // and slots stay as they were.
        if (m_car != null && Bootstrap.Instance != null)
        {
            // Destroy is deferred to the end of the frame, so the old car's parent is still
            // readable on the next line.
            Destroy(m_car.gameObject);
            Transform parent = m_car.transform.parent;
            m_car = Instantiate(m_prefab, parent, false);
            // The clone is a UI model: fixed offset under the parent, input off, kinematic body so
            // physics does not move it, and appearance loaded from the current garage car.
            m_car.transform.localPosition = new Vector3(0f, -0.189f, 0f);
            m_car.InputEnabled = false;
            m_car.UpdateFromGarageInfo(Bootstrap.Instance.InventoryManager.CurrentCar);
            m_car.SetLocalPlayer();
            m_car.ForUI = true;
            m_car.GetComponent<Rigidbody>().isKinematic = true;
            SetUpPerks();
        }
    }

    private void SetUpPerks()
    {
        foreach (GameObject tag in m_tags)
        {
            Destroy(tag);
        }
        m_tags.Clear();

        // Rarity colour index; starts at the perk count and steps down, so perk i gets
        // m_rareProps[i + 1]. With 2 perks, perk 1 uses entry 2 and perk 0 uses entry 1.
        int rarity = Bootstrap.Instance.InventoryManager.CurrentCar.m_perks.Count;

        // One placeholder per unfilled slot, from slot 3 down to one above the perk count; with 1
        // perk this makes slot 3 then slot 2. Each is moved to first sibling, so later clones end
        // up before earlier ones.
        for (int slot = 3; slot > Bootstrap.Instance.InventoryManager.CurrentCar.m_perks.Count; slot--)
        {
            GameObject emptyPerk = Instantiate(m_emptyPerk, m_emptyPerk.transform.parent, false);
            // The localized text is filled with the slot number and the rarity name stored in
            // m_carValues for that slot.
            emptyPerk.GetComponentInChildren<Text>(true).text = string.Format(ScriptLocalization.Get("Empty Perk"), slot.ToString(), Bootstrap.Instance.InventoryManager.m_carValues[slot].m_rarityProperties.m_name);
            emptyPerk.SetActive(true);
            emptyPerk.transform.SetAsFirstSibling();
            m_tags.Add(emptyPerk);
        }

        // Only set on the first build after enable. It picks the last placeholder added, which is
        // the lowest empty slot (the next one to be filled). If no slot is empty, none is picked.
        if (m_preGlowLocation == null && m_tags.Count > 0)
        {
            m_preGlowLocation = m_tags[m_tags.Count - 1].transform;
        }

        // Perks are added last to first and each is moved to first sibling, so the final order is
        // perk 0, perk 1 and so on, then empty slots in rising slot order; with 1 perk: perk 0,
        // empty 2, empty 3.
        for (int i = Bootstrap.Instance.InventoryManager.CurrentCar.m_perks.Count - 1; i >= 0; i--)
        {
            PerkDefinition perkDefinition = Bootstrap.Instance.InventoryManager.GetPerk(Bootstrap.Instance.InventoryManager.CurrentCar.m_perks[i]);
            GameObject perk = Instantiate(m_perk, m_perk.transform.parent, false);
            perk.GetComponentInChildren<Text>(true).text = ScriptLocalization.Get("Perks/" + perkDefinition.m_displayDescription);
            perk.SetActive(true);
            perk.transform.SetAsFirstSibling();
            perk.transform.Find("FrontImage").gameObject.GetComponent<Image>().color = m_rareProps[rarity].m_color;
            // The back image uses the rarity colour blended halfway towards black.
            perk.transform.Find("BackImage").gameObject.GetComponent<Image>().color = Color.Lerp(Color.black, m_rareProps[rarity].m_color, 0.5f);
            rarity--;
            m_tags.Add(perk);
        }
    }

    /// <summary>
    /// Needs enough currency for the price of the car's rarity tier; otherwise it only shows a
    /// not-enough-coins message and sends nothing.
    /// </summary>
    public void TuneUp()
    {
        string currency;
        uint price;
        CarInstanceDefinition currentCar = Bootstrap.Instance.InventoryManager.CurrentCar;
        int rarityIndex = currentCar.Value.m_rarityIndex;

        // Rarity 0 prices item C, 1 prices S, and 2 or any other value prices R.
        switch (rarityIndex)
        {
            case 0:
                Bootstrap.Instance.PlayfabManager.GetPriceForItem(UIGetPrice.ItemID.UPGRADECAR_C.ToString(), out currency, out price);
                break;
            case 1:
                Bootstrap.Instance.PlayfabManager.GetPriceForItem(UIGetPrice.ItemID.UPGRADECAR_S.ToString(), out currency, out price);
                break;
            case 2:
                Bootstrap.Instance.PlayfabManager.GetPriceForItem(UIGetPrice.ItemID.UPGRADECAR_R.ToString(), out currency, out price);
                break;
            default:
                Bootstrap.Instance.PlayfabManager.GetPriceForItem(UIGetPrice.ItemID.UPGRADECAR_R.ToString(), out currency, out price);
                break;
        }

        if (!Bootstrap.Instance.PlayfabManager.HasCurrency(currency, (int)price))
        {
            m_messageManager.CreatePrefilledMessage(m_messageManager.m_notEnoughCoins);
        }
        else
        {
            // The request and the sequence start together; the sequence animates while the reply
            // is pending and waits for PurchaseResult before revealing anything.
            Bootstrap.Instance.PlayfabManager.UpgradeCar(currentCar.m_playfabID, PurchaseResult);
            StartCoroutine(TuneUpSequence());
        }
    }

    /// <summary>
    /// Only the success flag is kept; the three result strings are not read.
    /// </summary>
    private void PurchaseResult(bool success, string resultA, string resultB, string resultC)
    {
        m_gotServerResult = true;
        m_upgradeSuccess = success;
    }

    private IEnumerator TuneUpSequence()
    {
        m_introAudioLink.Play(null, false);

        float timer = 0f;
        // Slide the menu 1500 units left and the attributes panel towards its end position along
        // the curve; LerpUnclamped lets curve values outside 0 to 1 overshoot either end.
        while (timer < m_moveMenuTime)
        {
            m_menu.localPosition = Vector3.LerpUnclamped(Vector3.zero, Vector3.left * 1500f, m_moveMenuCurve.Evaluate(timer / m_moveMenuTime));
            m_attributes.localPosition = Vector3.LerpUnclamped(m_attributesStartPos, m_attributesEndPos, m_moveMenuCurve.Evaluate(timer / m_moveMenuTime));
            timer += Time.deltaTime;
            yield return null;
        }
        // Snap the attributes to the exact end, since the last curve value is taken just before
        // the timer reaches m_moveMenuTime.
        m_attributes.localPosition = m_attributesEndPos;

        m_loadingSwirl.SetActive(true);
        // Poll once per frame until PurchaseResult has run.
        while (!m_gotServerResult)
        {
            yield return new WaitForEndOfFrame();
        }

        // Failure: show the generic error, put the menu and attributes back, clear the flag so the
        // next attempt waits again, and stop all coroutines on this component, this one included.
        if (!m_upgradeSuccess)
        {
            m_messageManager.CreatePrefilledMessage(m_messageManager.m_genericError);
            m_loadingSwirl.SetActive(false);
            m_menu.localPosition = Vector3.zero;
            m_attributes.localPosition = m_attributesStartPos;
            m_gotServerResult = false;
            StopAllCoroutines();
            yield break;
        }

        // Success: keep the swirl up half a second, then turn off user rotation so the spin below
        // has sole control of the car holder.
        yield return new WaitForSeconds(0.5f);
        m_loadingSwirl.SetActive(false);
        m_carRotator.enabled = false;

        MasterAudioLoopLink godRayLoop = default(MasterAudioLoopLink);
        // The god-ray loop plays through the spin and is stopped when the box explode sound
        // starts.
        m_boxGodRayAudioLink.PlayLoop(m_carHolder.transform, ref godRayLoop);

        GameObject pfx = Instantiate(m_finalParticles, m_PFXNode.position, Quaternion.identity, m_PFXNode.parent);
        // Only child particle systems named Puff are tinted, using the rarity entry at the current
        // perk count.
        foreach (ParticleSystem p in pfx.GetComponentsInChildren<ParticleSystem>())
        {
            if (p.name == "Puff")
            {
                p.startColor = m_rareProps[Bootstrap.Instance.InventoryManager.CurrentCar.m_perks.Count].m_color;
            }
        }

        // The pre-glow sits on the empty slot captured before the upgrade.
        GameObject pfx2 = Instantiate(m_preGlowPFX, m_preGlowLocation.position, Quaternion.identity, m_PFXNode.parent);

        timer = 0f;
        // Spin from the current yaw by m_spinUpAmount degrees along the curve, then snap straight
        // to zero yaw.
        float initY = m_carHolder.localRotation.eulerAngles.y;
        while (timer < m_spinUpTime)
        {
            m_carHolder.localRotation = Quaternion.AngleAxis(Mathf.LerpUnclamped(initY, m_spinUpAmount + initY, m_carSpinCurve.Evaluate(timer / m_spinUpTime)), Vector3.up);
            timer += Time.deltaTime;
            yield return null;
        }
        m_carHolder.localRotation = Quaternion.AngleAxis(0, Vector3.up);
        // Rebuild the slots so the new perk shows; no yield separates this from the unlock effect
        // below, so m_preGlowLocation still names the placeholder captured earlier, whose deferred
        // Destroy leaves its position readable this frame.
        SetUpPerks();
        m_cam.ApplyForceEffect(m_forceEffect, 2);
        // EFFECTS : TUNEUP FINAL //
        m_carRotator.enabled = true;
        // Hand rotation back to the user with an added burst of speed.
        m_carRotator.AddRotationSpeed();
        godRayLoop.Stop();
        m_boxExplodeAudioLink.Play(m_carHolder.transform, false);
        GameObject pfx3 = Instantiate(m_unlockPFX, m_preGlowLocation.position, Quaternion.identity, m_PFXNode.parent);
        // Hold the result on screen for 3.5 seconds; the three effect clones are destroyed only
        // after the screen switch.
        yield return new WaitForSeconds(3.5f);
        // Complete Sequence
        m_viewCarMenu.SetupScreen(Bootstrap.Instance.InventoryManager.CurrentCar);
        m_menuController.ExitShowroom();
        Destroy(pfx);
        Destroy(pfx2);
        Destroy(pfx3);
    }
}

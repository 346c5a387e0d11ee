/*
 * Shows one perk's badge with a status telling whether it can be applied, then runs the apply
 * sequence. SetUpScreen builds the badge mesh and disables the apply button when the local car
 * already has the perk or has no free slot in its category. ApplyPerk raises an input blocker and
 * starts an intro animation that ends by uploading the current car with the perk; the upload's
 * callback, AttemptApply, either records the perk and flies the badge into its slot with effects,
 * or shows an error. Both paths end in FinishedAnimation, which hides the blocker and moves to a
 * later wall.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using CrashyTownServerData;
using I2.Loc;

public class UIApplyPerk : MonoBehaviour
{
    #region Inspector Members

    [SerializeField]
    private Transform m_destination;

    [SerializeField]
    private CanvasGroup m_blockInput;

    [Header("Animation Settings")]
    [SerializeField]
    private Vector3 m_gotoSpot;

    [SerializeField]
    private Transform m_pin;

    [SerializeField]
    private AnimationCurve m_moveCurve;
    [SerializeField]
    private AnimationCurve m_moveCurve2;
    [SerializeField]
    private AnimationCurve m_rotationCurve;

    [SerializeField]
    private float m_rotationAmount;

    [SerializeField]
    private float m_animationTime;
    [SerializeField]
    private float m_animationTimeStart;

    [SerializeField]
    private AnimationCurve m_scale;

    [SerializeField]
    private UIMyPerks m_myPerks;

    [Header("PostAnimation")]
    [SerializeField]
    private UICameraShakeable m_cameraShake;
    [SerializeField]
    private ForceEffect m_cameraEffect;

    [SerializeField]
    private CanvasController m_canvas;

    [SerializeField]
    private GameObject m_pfx;

    [SerializeField]
    private GameObject m_confetti;

    [SerializeField]
    private Transform m_confettiNode;

    [Header("Setup Screen")]
    [SerializeField]
    private Text m_heading;
    [SerializeField]
    private Text m_description;

    /// <summary>
    /// Instance of the perk's mesh under the pin; replaced on each SetUpScreen and destroyed when
    /// the badge lands.
    /// </summary>
    private GameObject m_pinMesh;

    [SerializeField]
    private Image m_backing;

    [SerializeField]
    private GameObject m_perkButtons;

    [SerializeField]
    private UIBlockingMessageManager m_messages;

    [Header("Status")]
    [SerializeField]
    private Image m_statusBacking;
    [SerializeField]
    private Text m_statusText;

    [SerializeField]
    private Color m_canApplyColor;
    [SerializeField]
    private Color m_cannotApplyColor;

    [SerializeField]
    private Button3D m_applyButton;

    [Header("Audio Links")]
    [SerializeField]
    [MasterAudioBusGroup(new string[] { "Menu" })]
    private MasterAudioLink m_introAudioLink;
    [SerializeField]
    [MasterAudioBusGroup(new string[] { "Menu" })]
    private MasterAudioLink m_spinBadgeAudioLink;
    [SerializeField]
    [MasterAudioBusGroup(new string[] { "Menu" })]
    private MasterAudioLink m_confettiAudioLink;

    #endregion

    /// <summary>
    /// Perk chosen by the last SetUpScreen; the apply sequence reads it, so SetUpScreen must run
    /// before ApplyPerk.
    /// </summary>
    private PerkDefinition m_perkDef;

    private Vector3 m_originalPosition;

    private void Start()
    {
        // Captured once here so each SetUpScreen can put the pin back after an apply animation has
        // moved it.
        m_originalPosition = m_pin.localPosition;
    }

    public void SetUpScreen(PerkDefinition perkDef)
    {
        Destroy(m_pinMesh);

        m_description.text = ScriptLocalization.Get("Perks/" + perkDef.m_displayDescription);

        // Passing false keeps the mesh's own local transform under the pin rather than its world
        // pose.
        m_pinMesh = Instantiate(perkDef.m_mesh, m_pin, false);

        m_backing.color = perkDef.m_color;

        m_perkDef = perkDef;

        m_pin.localPosition = m_originalPosition;
        m_pin.localScale = Vector3.one;
        m_pin.localRotation = Quaternion.identity;

        m_blockInput.alpha = 0f;

        // Any matching perk on the local car marks a duplicate; this check takes priority over the
        // slot check below.
        bool hasPerk = false;

        foreach(var v in Car.LocalPlayerCar.Perks)
        {
            if (v == perkDef)
            {
                hasPerk = true;
            }
        }

        if(hasPerk)
        {
            m_applyButton.isDisabled = true;
            m_statusBacking.color = m_cannotApplyColor;
            m_statusText.text = ScriptLocalization.Get("Perks/Duplicate Perk");
        }
        else if(Car.LocalPlayerCar.FindFirstFreePerkSlot(perkDef.m_category) == -1)
        {
            // A result of -1 from FindFirstFreePerkSlot is treated as no free slot for this
            // category.
            m_applyButton.isDisabled = true;
            m_statusBacking.color = m_cannotApplyColor;
            m_statusText.text = ScriptLocalization.Get("Perks/No Slot");
        }
        else
        {
            m_applyButton.isDisabled = false;
            m_statusBacking.color = m_canApplyColor;
            m_statusText.text = ScriptLocalization.Get("Perks/Apply Perk");
        }
    }

    //Fields Public in order to attach on the prefabbed button press in Unity
    public void ApplyPerk()
    {
        // The blocker's alpha is driven by the intro, and its object stays active until
        // FinishedAnimation.
        m_blockInput.gameObject.SetActive(true);

        StartCoroutine(ApplyAnimation());
    }

    private IEnumerator ApplyAnimation()
    {
        Vector3 startPos = m_pin.position;
        m_introAudioLink.Play();

        float timer = 0;

        while (timer < m_animationTimeStart)
        {
            m_pin.position = Vector3.LerpUnclamped(startPos, m_gotoSpot, m_moveCurve2.Evaluate(timer / m_animationTimeStart));

            // Scale goes from 1 to the success curve's first value, so ApplySuccess starts without
            // a jump in size.
            m_pin.localScale = Mathf.Lerp(1, m_scale.Evaluate(0), m_moveCurve2.Evaluate(timer / m_animationTimeStart)) * Vector3.one;

            // The blocker fades in linearly; e.g. halfway through the intro its alpha is 0.5.
            m_blockInput.alpha = timer / m_animationTimeStart;

            timer += Time.deltaTime;

            yield return null;
        }

        // After the intro, the badge's landing spot is looked up for ApplySuccess, and the car is
        // uploaded with the perk; the server's answer decides in AttemptApply.
        m_destination = m_myPerks.GetPerkLocation(m_perkDef.m_category);
        CarInstanceDefinition car = Bootstrap.Instance.InventoryManager.CurrentCar;
        car.m_perks.Add(m_perkDef.name);
        Bootstrap.Instance.PlayfabManager.UploadCar(car, AttemptApply);
        // The perk sits in the car's list only for the UploadCar call; it is added for good in
        // AttemptApply when the upload succeeds.
        car.m_perks.Remove(m_perkDef.name);
    }

    private IEnumerator ApplySuccess()
    {
        m_spinBadgeAudioLink.Play();

        float timer = 0;

        Vector3 startPos = m_pin.position;

        while (timer < m_animationTime)
        {
            // The destination is read each frame, so the badge follows the slot if it moves.
            m_pin.position = Vector3.LerpUnclamped(startPos, m_destination.position, m_moveCurve.Evaluate(timer / m_animationTime));

            m_pin.localRotation = Quaternion.AngleAxis(Mathf.LerpUnclamped(0, m_rotationAmount, m_rotationCurve.Evaluate(timer / m_animationTime)), Vector3.up);

            m_pin.localScale = m_scale.Evaluate(timer / m_animationTime) * Vector3.one;

            timer += Time.deltaTime;

            yield return null;
        }

        // Snap to the exact end; scale is left at the curve's last sampled value.
        m_pin.position = m_destination.position;
        m_pin.localRotation = Quaternion.identity;

        // Effects are parented beside the slot; the burst sits on the slot while the confetti goes
        // to its own node.
        GameObject pfx = Instantiate(m_pfx, m_destination.parent, false);
        pfx.transform.position = m_destination.position;

        GameObject confetti = Instantiate(m_confetti, m_destination.parent, false);
        confetti.transform.position = m_confettiNode.position;

        Destroy(m_pinMesh);

        m_blockInput.alpha = 0;
        // Turning the buttons off and on again re-runs their OnDisable and OnEnable handlers.
        m_perkButtons.SetActive(false);
        m_perkButtons.SetActive(true);

        m_cameraShake.ApplyForceEffect(m_cameraEffect, 1);

        m_confettiAudioLink.Play();

        // Two seconds of effects play before the screen moves on.
        yield return new WaitForSeconds(2f);

        FinishedAnimation();
    }

    private void AttemptApply(bool success)
    {
        print("Applied perk: " + success);

        if (success)
        {     
            // The perk is added to the stored car first, then the live local car is updated from
            // that stored car.
            Bootstrap.Instance.InventoryManager.CurrentCar.m_perks.Add(m_perkDef.name);

            Car.LocalPlayerCar.UpdateFromGarageInfo(Bootstrap.Instance.InventoryManager.CurrentCar);

            StartCoroutine(ApplySuccess());
        }
        else
        {
            // On failure the perk stays off the car, no landing animation runs, and the screen
            // moves on right away.
            m_messages.CreatePrefilledMessage(m_messages
                .m_genericError);

            FinishedAnimation();
        }
    }

    public void FinishedAnimation()
    {
        // Reached from both the success and failure paths; hiding the blocker lets input through
        // again.
        m_blockInput.gameObject.SetActive(false);

        // The target wall is three past the current canvas's wall; e.g. from wall 2 the target
        // canvas gets wall 5 before the move.
        m_canvas.m_myWall = WallController.instance.m_currentCanvas.m_myWall + 3;

        WallController.instance.GoToWallByMenu(m_canvas);
    }
}

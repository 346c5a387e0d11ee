/*
 * Drives a projector-based target ring and its arrow through coroutines. ShowTargetRing plays a
 * lock-on sound and fades the ring in, while the shooting coroutines grow the ring over the local
 * player weapon's warm-up time. Each animation turns elapsed time into a 0–1 ratio and samples
 * inspector curves with it. Values are then snapped afterwards, because the last frame's ratio
 * stays below 1. The ringVisible flag stops ShowRing from restarting while the ring is shown; it
 * is cleared on disable or when ShootingAnimation finishes.
 */
using System.Collections;
using UnityEngine;


public class TargetRingAnimations : MonoBehaviour
{
    [Header("Hook Ups")]
    [SerializeField] private Projector m_Projector;
    [SerializeField] private Material m_projectorMaterial;
    [SerializeField] private Texture m_lockedOnTexture;
    [SerializeField] private Texture m_shootingTexture;

    [Header("Shooting Animation")]
    [SerializeField] private float m_switchTextureTime;
    [SerializeField] private AnimationCurve m_shootingScale;
    /// <summary>
    /// Degrees about the projector's forward axis, scaled by the Z rotation curve.
    /// </summary>
    [SerializeField] private float m_shootingMaxZRotation;
    [SerializeField] private AnimationCurve m_shootingZRotationCurve;
    [SerializeField] private AnimationCurve m_shootingAlphaCurve;

    [Header("Show Target Animation")]
    [SerializeField] private float m_showTime;
    [SerializeField] private AnimationCurve m_appearScaleCurve;
    [SerializeField] private AnimationCurve m_appearAlphaCurve;

    [Header("Arrow animation stuff")]
    [SerializeField] private GameObject m_arrow;
    [SerializeField] private AnimationCurve m_arrowRotationCurve;
    [SerializeField] private float m_arrowRotationAmount;

    [SerializeField] private AnimationCurve m_arrowMoveCurve;
    /// <summary>
    /// Local up offset the arrow reaches when the move curve returns 1. LerpUnclamped lets curve
    /// values above 1 overshoot it.
    /// </summary>
    [SerializeField] private float m_arrowHeight;

    [SerializeField] private AnimationCurve m_arrowScaleShoot;
    [SerializeField] private AnimationCurve m_arrowScaleReload;
    [SerializeField, MasterAudioBusGroup(new string[] { "Combat" })] private MasterAudioLink m_targetAudioLink;
    private bool ringVisible;
    private void OnEnable()
    {
    }
    public void StartShooting()
    {
    }
    public void StartShootingNew()
    {
        StartCoroutine(ShootingAnimationNew());
    }
    public void ShowTargetRing()
    {
        // The flag stops a second show coroutine from stacking on one that already ran.
        if (!ringVisible)
        {
            StartCoroutine(ShowRing());
            ringVisible = true;
        }
    }

    private IEnumerator ShootingAnimationNew()
    {
        float timer = 0;

        // Warm-up is read once when the coroutine starts, so a weapon change during the run
        // doesn't alter it.
        var weaponTime = Car.LocalPlayerCar.Weapon.Definition.m_warmUpTime;

        while (timer < weaponTime)
        {
            var timerRatio = (timer / weaponTime);

            // Scale grows linearly from 2.5 by 4 per second, e.g. a 0.5 s warm-up ends near 4.5.
            transform.localScale = Vector3.one * (2.5f + timer * 4f);

            timer += Time.deltaTime;
            yield return null;
        }
    }

    private IEnumerator ShootingAnimation()
    {
        float timer = 0;

        var weaponTime = Car.LocalPlayerCar.Weapon.Definition.m_warmUpTime;
        bool textureSwitched = false;

        Color ringColour = Color.red;

        while (timer < weaponTime)
        {
            var timerRatio = (timer / weaponTime);

            // While the ratio is below this threshold, the material is given the shooting texture
            // on each frame.
            if (!textureSwitched && timerRatio < m_switchTextureTime)
                m_projectorMaterial.SetTexture("_ShadowTex", m_shootingTexture);

            m_Projector.orthographicSize = m_shootingScale.Evaluate(timerRatio);
            m_Projector.gameObject.transform.localRotation = Quaternion.AngleAxis(m_shootingZRotationCurve.Evaluate(timerRatio) * m_shootingMaxZRotation, Vector3.forward);
            // Only alpha follows the curve; the red RGB stays fixed.
            ringColour.a = m_shootingAlphaCurve.Evaluate(timerRatio);
            m_projectorMaterial.SetColor("_Color", ringColour);

            m_arrow.transform.localPosition = Vector3.LerpUnclamped(Vector3.zero, Vector3.up * m_arrowHeight, m_arrowMoveCurve.Evaluate(timerRatio));
            m_arrow.transform.localRotation = Quaternion.AngleAxis(m_arrowRotationAmount * m_arrowRotationCurve.Evaluate(timerRatio), Vector3.up);

            m_arrow.transform.localScale = Vector3.LerpUnclamped(Vector3.zero, Vector3.one, m_arrowScaleShoot.Evaluate(timerRatio));

            timer += Time.deltaTime;
            yield return null;
        }

        m_arrow.transform.localPosition = Vector3.zero;
        m_arrow.transform.localRotation = Quaternion.identity;
        // The loop exits before the ratio reaches 1, so the arrow's final scale is taken
        // explicitly from the curve at 1.
        m_arrow.transform.localScale = Vector3.LerpUnclamped(Vector3.zero, Vector3.one, m_arrowScaleShoot.Evaluate(1));

        // Darken the ring
        ringColour.a = 0f;
        m_projectorMaterial.SetColor("_Color", ringColour);

        // Lets ShowTargetRing show the ring again.
        ringVisible = false;
    }

    private IEnumerator ShowRing()
    {
        float timer = 0;

        Color ringColour = Color.red;

        m_projectorMaterial.SetTexture("_ShadowTex", m_lockedOnTexture);
        // The lock-on sound starts once, before the fade-in loop.
        m_targetAudioLink.Play(transform, false);
        while (timer < m_showTime)
        {
            var timerRatio = (timer / m_showTime);

            m_Projector.orthographicSize = m_appearScaleCurve.Evaluate(timerRatio);
            ringColour.a = m_appearAlphaCurve.Evaluate(timerRatio);
            m_projectorMaterial.SetColor("_Color", ringColour);

            m_arrow.transform.localScale = Vector3.LerpUnclamped(Vector3.zero, Vector3.one, m_arrowScaleReload.Evaluate(timerRatio));

            // The arrow turns up to 180 degrees here, scaled by the same rotation curve,
            // independent of m_arrowRotationAmount.
            m_arrow.transform.localRotation = Quaternion.AngleAxis(180 * m_arrowRotationCurve.Evaluate(timerRatio), Vector3.up);

            timer += Time.deltaTime;
            yield return null;
        }

        // Snap to the rest pose, since the last frame sampled a ratio below 1.
        m_arrow.transform.localScale = Vector3.one;
        m_arrow.transform.localRotation = Quaternion.identity;
    }

    private void OnDisable()
    {
        // Clearing the flag on disable lets the ring be shown again after the object is
        // re-enabled.
        ringVisible = false;
    }
}

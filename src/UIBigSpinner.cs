using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using CrashyTownServerData;
using DarkTonic.MasterAudio;

//The class for the spinning wheel mini-game
public class UIBigSpinner : MonoBehaviour
{

    #region inspector fields
    [Header("Hookups")]
    [SerializeField]
    private Transform m_wheel;

    [SerializeField]
    private Transform m_ticker;

    [SerializeField]
    private Transform m_ticker2;

    [SerializeField]
    private UIDailyGiftPrize m_wheelPrizeTemplate;

    [Header("Spin Animation")]
    [SerializeField]
    private AnimationCurve[] m_spinEndCurves;

    [SerializeField]
    private float m_finalFlavourTime;

    [SerializeField]
    private AnimationCurve[] m_finalFlavourCurves;

    [SerializeField]
    private float m_spinPeakSpeed;
    [SerializeField]
    private float m_spinIdleSpeed;
    [SerializeField]
    private float m_accelerationSpeed;

    [SerializeField]
    private MinMax m_spinTime;

    [Header("Ticker")]
    //Ticker variable control
    [SerializeField]
    private float m_edgeThickness;
    [SerializeField]
    private float m_maxTickerRotation;

    [SerializeField]
    private float m_returnSpeed;

    [SerializeField]
    private float m_minTickSFXTime;
    private float m_sfxTimer;

    [MasterAudioBusGroup(new string[] { "Menu" })]
    //Tick SFX
    [SerializeField]
    private MasterAudioLink m_tickSound;

    [MasterAudioBusGroup(new string[] { "Menu" })]
    //Start SFX for spinning
    [SerializeField]
    private MasterAudioLink m_startSound;
    //For changing parameters of SFX based on spin speed
    [SerializeField]
    private MinMax m_wheelSpeed;
    [SerializeField]
    private MinMax m_tickPitch;
    [SerializeField]
    private MinMax m_tickVolume;

    [Header("Dragging")]
    //The settings primarily regarding dragging and dragging feel
    [SerializeField]
    private float m_maxDragSpeed;
    [SerializeField]
    private float m_dragSensitivity;
    [SerializeField]
    private float m_dragSmoothing;
    [SerializeField]
    private float m_catchUpToMouseFactor;
    [SerializeField]
    private float m_dragSpeedFriction;
    #endregion

    //These entries are children of the main spinner, we have control to delete them regardless of what they are
    private List<UIDailyGiftPrize> m_rewardTableEntries = new List<UIDailyGiftPrize>();

    //The list of backing images the spinner renders entries to
    public List<Image> m_backingImages = new List<Image>();

    //Helper variables for controlling the drag of the wheel
    private float m_dragSpeed;
    private float m_angleSection;
    private float m_tickerRotation;
    private float m_sectionMinAngle = -1000;
    private float m_sectionMaxAngle = -1000;
    public int m_stopIndex = -1;
    private float m_oldAngle;
    private float m_angleWrap;
    private float wheelSpeed;

    //Whether it is spinning
    public bool m_spinning = false;
    private float m_currentAngleSection;

    //Variable control for drag
    private bool m_dragging;
    private bool m_canDrag;
    private float m_originalInputY;

    #region Blur settings
    [Header("Blur settings")]
    [SerializeField]
    private Camera m_mainCamera;

    [SerializeField]
    private Camera m_blurCamera;

    [SerializeField]
    private GameObject m_blurDepth;

    [SerializeField]
    private float m_blurFactor;
    [SerializeField]
    private float m_minBlur;
    [SerializeField]
    private float m_minBlurOffTime;
    private float m_blurOffTime = -1; 

    [SerializeField]
    private BlurOptimized m_blur;
    #endregion  

    /// <summary>
    /// Rebuilds the wheel and restarts the idle spin each time the object is enabled.
    /// </summary>
    private void OnEnable()
    {
        Reset();
    }

    //Should be called whenever the daily gift screen is opened up (canvas)
    public void Reset()
    {
        m_blurOffTime = -1;

        // The idle coroutine is restarted here without stopping the old one. Only StartSpin and
        // EndSpin stop coroutines.
        StartCoroutine(Idle());

        SetBlurEnabled(0);

        m_canDrag = true;

        m_wheel.localRotation = Quaternion.identity;

        // Each entry is added to this list twice, so Destroy is called on the same object twice.
        foreach (var v in m_rewardTableEntries)
        {
            Destroy(v.gameObject);
        }

        m_rewardTableEntries.Clear();

        m_wheelPrizeTemplate.gameObject.SetActive(false);

        int angleCounter = 0;

        //Cycle through the rewards twice
        for (int cycle = 0; cycle < 2; cycle++)
        {
            for (int i = 0; i < Bootstrap.Instance.DailyRewardManager.NextRewards.Count; i++)
            {
                UIDailyGiftPrize prize = Instantiate(m_wheelPrizeTemplate, m_wheelPrizeTemplate.transform.parent, false);

                prize.SetUpPrize(Bootstrap.Instance.DailyRewardManager.NextRewards[i]);

                prize.gameObject.SetActive(true);

                m_rewardTableEntries.Add(prize);

                prize.gameObject.SetActive(true);

                //Positions the wheel the right way
                prize.transform.localRotation = Quaternion.AngleAxis(angleCounter * -30, Vector3.right);

                angleCounter++;

                m_rewardTableEntries.Add(prize);

                // This list is never cleared, so each Reset adds the glow images again.
                m_backingImages.Add(prize.m_glow);
            }

        }
    }

    //A constant idle spinning procedure
    private IEnumerator Idle()
    {
        float timer = 0;

        Quaternion lastRotation = Quaternion.identity;

        while (true)
        {
           
            // Idle spin only runs while the wheel is not being dragged and has almost stopped.
            // When a drag ends, the spin continues from the rotation the drag left.
            if (!m_dragging && Mathf.Abs(m_dragSpeed) < 0.1f)
            {
                m_wheel.localRotation = lastRotation * Quaternion.AngleAxis(timer * m_spinIdleSpeed, Vector3.left);

                timer += Time.deltaTime;

                wheelSpeed = m_spinIdleSpeed;
            }
            else
            {
                lastRotation = m_wheel.localRotation;
                timer = 0;
            }

            yield return null;
        }
    }

    public void ClickDown()
    {
        //Need to lock the direction in Y only
         m_originalInputY = Input.mousePosition.y;

        m_dragging = true;
    }

    public void ClickUp()
    {      
        m_dragging = false;
    }

    //Call once to start.
    //Presets the coroutine to start spinning up from the current rotation (possible: idle or dragged)
    public void StartSpin()
    {
        m_spinning = true;
        m_canDrag = false;

        // Stops the idle coroutine and any end animation that is running, so only the spin-up
        // changes the rotation.
        StopAllCoroutines();

        StartCoroutine(StartSpinAnimation());
    }

    //Controls the blur (called sparsely)
    private void SetBlurEnabled(float amount)
    {
        amount = Mathf.Abs(amount);

        // The blur is scaled by frame time against a 60 fps frame, so a fast frame gives more
        // blur. The result is limited to between 0 and 3.5.
        amount *= m_blurFactor / (Time.deltaTime * 60);

        amount = Mathf.Clamp(amount, 0, 3.5f);

        // Once the blur has turned off, it stays off for at least m_minBlurOffTime. A value of 0
        // means the blur is currently on.
        if (amount > m_minBlur && Time.time - m_blurOffTime > m_minBlurOffTime)
        {
            m_blurOffTime = 0;

            m_blurDepth.SetActive(true);
            m_blurCamera.gameObject.SetActive(true);
            // Hides layer 19 from the main camera while the blur camera draws it.
            m_mainCamera.cullingMask = int.MaxValue & ~(1 << Layers.SpinnerBlur);

            m_blur.blurSize = amount;
        }
        else
        {
            m_blurDepth.SetActive(false);
            m_blurCamera.gameObject.SetActive(false);
            m_mainCamera.cullingMask = int.MaxValue;

            if (m_blurOffTime == 0)
            {
                m_blurOffTime = Time.time;
            }
        }
    }

    //FromCurrent -> MAX
	/// <summary>
	/// Starts the spin animation.
	/// </summary>
	/// <returns>The spin animation.</returns>
    private IEnumerator StartSpinAnimation()
    {
        float timer = 0;
        float speed = m_spinIdleSpeed;
        float startAngle = -m_wheel.localRotation.eulerAngles.x;
        float previousAngle = startAngle;

        m_startSound.Play(transform, true);

        while (true)
        {
            speed = Mathf.MoveTowards(speed, m_spinPeakSpeed, m_accelerationSpeed * Time.deltaTime);
            // The starting offset decays to 0 at 180 degrees per second, so the spin joins the
            // fixed-speed rotation.
            startAngle = Mathf.MoveTowards(startAngle, 0, 180 * Time.deltaTime);

            m_wheel.localRotation = Quaternion.AngleAxis(speed * timer + startAngle, Vector3.left);

            SetBlurEnabled(wheelSpeed);

            previousAngle = speed * timer + startAngle;
            timer += Time.deltaTime;
            wheelSpeed = speed;

            yield return null;
        }
    }

    //Call when there is a result, it will handle the rest
    public void EndSpin()
    {
        // m_spinning stays true during the stop animation so that dragging stays locked. It
        // becomes false only after the final snap.
        m_spinning = true;
        m_dragSpeed = 0;

        StopAllCoroutines();

        StartCoroutine(EndSpinAnimation());
    }

	/// <summary>
	/// Ends the spin animation.
	/// </summary>
	/// <returns>The spin animation.</returns>
    private IEnumerator EndSpinAnimation()
    {
        Debug.Log("EndSpinAnimCalled");
        float timer = 0;

        float totalTime = m_spinTime.Random();

        int curve = Random.Range(0, m_spinEndCurves.Length);
        int fcurve = Random.Range(0, m_finalFlavourCurves.Length);

        int fcurveFlip = 1;
        if (Random.Range(0.0f, 1.0f) < 0.5f)
            fcurveFlip = -1;

        float startAngle = m_wheel.localRotation.eulerAngles.x;
        float previousAngle = startAngle;
      
        while (timer < totalTime)
        {
 

            float ratio = (timer / totalTime);

            float angle = m_spinEndCurves[curve].Evaluate(ratio) * m_spinPeakSpeed;

            wheelSpeed = angle;

            angle += 15 * m_finalFlavourCurves[fcurve].Evaluate(0) * fcurveFlip;

            // The curve value is added to 30 degrees times m_stopIndex, so the wheel stops on that
            // section. For example, an index of 4 stops at 120 degrees.
            m_wheel.localRotation = Quaternion.AngleAxis(angle + (30 * m_stopIndex), Vector3.right);

            SetBlurEnabled(wheelSpeed);

            previousAngle = angle + (30 * m_stopIndex);

            timer += Time.deltaTime;

            yield return null;
        }

        SetBlurEnabled(0);

        timer = 0;
        totalTime = m_finalFlavourTime;

        while (timer < totalTime)
        {

            float ratio = (timer / totalTime);

            float angle = 15 * m_finalFlavourCurves[fcurve].Evaluate(ratio) * fcurveFlip;

            wheelSpeed = angle;

            m_wheel.localRotation = Quaternion.AngleAxis(angle + (30 * m_stopIndex), Vector3.right);

            timer += Time.deltaTime;

            yield return null;
        }

        // Snaps exactly onto the target section after the wobble.
        m_wheel.localRotation = Quaternion.AngleAxis(30 * m_stopIndex, Vector3.right);

        m_spinning = false;
    }

	/// <summary>
	/// Handles dragging, section tracking and the ticker every frame.
	/// </summary>
    void Update()
    {

        //Drag control directly links to the Transform rotation, so it always catches up (obviously can reduce personal speed via 'catchup' variable)
        if (!m_spinning && m_canDrag)
        {           
            if (m_dragging)
            {
                float inputAmount = m_originalInputY - Input.mousePosition.y;

                m_dragSpeed = Mathf.LerpUnclamped(m_dragSpeed, inputAmount, m_dragSmoothing * Time.deltaTime * 60);

                m_dragSpeed = Mathf.Clamp(m_dragSpeed, -m_maxDragSpeed, m_maxDragSpeed);

                m_originalInputY = Mathf.MoveTowards(m_originalInputY, Input.mousePosition.y, Mathf.Abs(m_dragSpeed) * m_catchUpToMouseFactor);
            }
            else
            {
                m_dragSpeed *= m_dragSpeedFriction;
            }

            m_wheel.localRotation = m_wheel.localRotation * Quaternion.AngleAxis(m_dragSpeed * m_dragSensitivity, Vector3.left);

        }

        //The wheel's forward that shows up on the camera, used to calculate the symbol that is presently selected etc.
        //Signed angle calculation because Vector3.Angle only goes 0-180
        Vector3 forward = m_wheel.forward;
        // The result is a signed angle from -180 to 180, made continuous across turns by adding
        // m_angleWrap.
        float originalAngle = Vector3.Angle(forward, Vector3.forward);
        //Sign
        float signOriginal = Mathf.Sign(Vector3.Cross(forward, Vector3.right).z);

        originalAngle *= signOriginal;
        originalAngle += m_angleWrap;

        //If it wraps past -180 or 180 just between frames, so basically the wheel crashed through the seam, deal with it and it will all works out
        if (Mathf.Abs(m_oldAngle - originalAngle) > 180)
        {
            if (m_oldAngle < originalAngle)
            {
                m_angleWrap = m_angleWrap - 360;
                originalAngle -= 360;
                m_oldAngle = originalAngle;
            }
            else
            {
                m_angleWrap = m_angleWrap + 360;
                originalAngle += 360;
                m_oldAngle = originalAngle;
            }
        }
        else
        {
            m_oldAngle = originalAngle;
        }

        if (originalAngle < m_sectionMinAngle || originalAngle > m_sectionMaxAngle)
        {//Passed between sections
            // Sections are 30 degrees wide, and each boundary is widened by m_edgeThickness on
            // both sides, so a small wobble near an edge does not count as a new section.
            m_angleSection = Mathf.RoundToInt(originalAngle / 30f);

            m_sectionMinAngle = m_angleSection * 30f - (15 + m_edgeThickness);
            m_sectionMaxAngle = m_angleSection * 30f + (15 + m_edgeThickness);

            if (m_spinning)
            {//Kick the ticker if spinning
                m_tickerRotation = -m_maxTickerRotation;

                m_ticker.localRotation = Quaternion.AngleAxis(m_tickerRotation, Vector3.forward);
                m_ticker2.localRotation = Quaternion.AngleAxis(-m_tickerRotation, Vector3.forward);

            }

            // The tick sound is limited by m_minTickSFXTime. Its volume and pitch follow the wheel
            // speed within m_wheelSpeed.
            if(m_sfxTimer > m_minTickSFXTime)
            {
                float lerp = Mathf.InverseLerp(m_wheelSpeed.Min, m_wheelSpeed.Max, Mathf.Abs(wheelSpeed));

                MasterAudio.PlaySound(m_tickSound.AudioId, Mathf.Lerp(m_tickVolume.Min, m_tickVolume.Max, lerp), Mathf.Lerp(m_tickPitch.Min, m_tickPitch.Max, lerp));
                m_sfxTimer = 0;
            }
                
        }
        else
        {//Situate the ticker to show the current angle, closer between the two section, the more the ticker is angled
            float tickerRotation = 0;
            float dist1 = Mathf.Abs(originalAngle - m_sectionMinAngle);
            float dist2 = Mathf.Abs(originalAngle - m_sectionMaxAngle);

            // The ticker leans more the closer the wheel is to either section edge, and leans
            // toward that edge.
            tickerRotation += Mathf.Lerp(m_maxTickerRotation, 0f, dist2 / (m_edgeThickness * 2));
            tickerRotation -= Mathf.Lerp(m_maxTickerRotation, 0f, dist1 / (m_edgeThickness * 2));


            m_tickerRotation = Mathf.MoveTowards(m_tickerRotation, 0, m_returnSpeed * Time.deltaTime);

            // The ticker keeps whichever lean is larger, the decaying kick or the lean from the
            // angle, so a kick fades out smoothly.
            if (m_tickerRotation > 0 || tickerRotation > 0)
            {
                tickerRotation = Mathf.Max(tickerRotation, m_tickerRotation);
            }
            else if(m_tickerRotation < 0 || tickerRotation < 0)
            {
                tickerRotation = Mathf.Min(tickerRotation, m_tickerRotation);
            }

            m_ticker.localRotation = Quaternion.AngleAxis(tickerRotation, Vector3.forward);
            m_ticker2.localRotation = Quaternion.AngleAxis(-tickerRotation, Vector3.forward);

            m_tickerRotation = tickerRotation;
        }

        m_sfxTimer += Time.deltaTime;
    }

}

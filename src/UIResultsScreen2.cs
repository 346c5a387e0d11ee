/*
 * Plays the end-of-run results screen as one long coroutine. StartAnimating launches
 * RewardsSequence, which may first show a completed-mission panel and pay its reward. It then
 * counts up points, coins and XP, celebrates a new best, and reveals wrecked cars one by one.
 * Finally it waits for the next button, pays out XP and coins, and leaves the showroom. PressNext,
 * the click-driven Update and StartTickupAdReward feed into the running sequence through shared
 * fields, and Share hides chosen UI to capture a square screenshot.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

using System.Globalization;

using I2.Loc;

public class UIResultsScreen2 : MonoBehaviour
{
    #region Member Variables
    /// <summary>
    /// PressNext sets this, and RewardsSequence polls it in two wait loops. Each loop resets it to
    /// false once seen, so one press releases only one wait.
    /// </summary>
    public bool m_nextButtonPressed = false;

    [Header("Hook Ups")]
    [SerializeField] private UIRewardController m_rewardController;
    [SerializeField] private UIXPField m_xpField = null;
    [SerializeField] private MenuController m_menuController = null;
    [SerializeField] private UIMissionEndGame m_mission = null;

    [SerializeField] private Transform m_mainResultsHolder = null;
    [SerializeField] private Transform m_missionHolder = null;

    [Header("Animation Settings")]
    [SerializeField] private float m_xOffset;
    [SerializeField] private AnimationCurve m_moveCurve = null;
    [SerializeField] private AnimationCurve m_textScaleCurve = null;
    [SerializeField] private float m_missionSequenceMoveTime;

	[Header("Timers")]
	[SerializeField] private float m_animateTime;

    [Header("Strings")]
    [SerializeField] private Text m_finalPointsText = null;
    [SerializeField] private Text m_bestPointsText = null;
    [SerializeField] private Text m_carsWreckedText = null;
    [SerializeField] private Text m_wreckedByText = null;
	[SerializeField] private Text m_moreText = null;

    [SerializeField] private Transform m_pointsStampPos = null;
    [SerializeField] private Transform m_youWreckedTextTransform = null;
    [SerializeField] private Transform m_carsWreckedNumberTransform = null;
    [SerializeField] private Transform m_moreCarsTransform = null;
    [SerializeField] private GameObject m_newBest = null;

    [Header("Cars")]
    [SerializeField] private float m_carPositionXoffset;
    [SerializeField] private float m_carPositionBaseY;
    [SerializeField] private float m_carPositionYoffset = 0.0f;
    [SerializeField] private UICarSubMenu m_carContainer = null;
	[SerializeField] private GameObject m_jazz = null;
    [SerializeField] private float m_carRotation;
    [SerializeField] private AnimationCurve m_carScaleCurve = null;
    [SerializeField] private float m_carScaleTime;
	/// <summary>
	/// Panel transforms spawned by SetUpCars, at most three. RewardsSequence scales them in one at
	/// a time in list order.
	/// </summary>
	List<Transform> m_cars = new List<Transform>();

    [Header("Button")]
    [SerializeField] private Transform m_button = null;
	[SerializeField] private Transform m_missionButton = null;
    [Header("FX")]
    [SerializeField] private ForceEffect m_camShake = null;
    [SerializeField] private UICameraShakeable m_cam = null;
    [SerializeField] private GameObject m_pfx = null;
    [SerializeField] private GameObject m_confetti = null;
    [SerializeField] private GameObject m_newBestPFX = null;

    [Header("CurrencyJunk")]
    [SerializeField] private Transform m_currencyHolder = null;
    [SerializeField] private Text m_coinsText = null;
    [SerializeField] private Text m_XPText = null;
    [SerializeField] private Text m_gemsText = null;
    [SerializeField] private GameObject m_gemsHolder = null;

    /// <summary>
    /// Multiplier on Time.deltaTime in MoveObject and ScaleCar. The count-up and car scale-in loops
    /// in RewardsSequence use plain deltaTime and ignore it.
    /// </summary>
    public float m_AnimSpeed = 1f;
    /// <summary>
    /// Base value that TickupCoinReward counts up from. RewardsSequence sets it after the count-up,
    /// and each ad reward raises it by its amount.
    /// </summary>
    int m_coinReward;
    /// <summary>
    /// Sum of ad-reward amounts. It is added to the coin payout after the final next press and then
    /// reset to zero.
    /// </summary>
    int m_totalAdRewards;

    [Header("Sharing")]
    [SerializeField] private GameObject m_gameLogo = null;
    [SerializeField] private GameObject[] m_removeUI;

    #region AudioLinks
    [Header("AudioLinks")]
    [SerializeField] private AnimationCurve m_countUpPitchCurve = null;
    [SerializeField][MasterAudioBusGroup("Menu")] private MasterAudioLink m_countUpAudioLink = null;
    [SerializeField][MasterAudioBusGroup("Menu")] private MasterAudioLink m_countFinishedAudioLink = null;
    [SerializeField][MasterAudioBusGroup("Menu")] private MasterAudioLink m_slideInAudioLink = null;
    [SerializeField][MasterAudioBusGroup("Menu")] private MasterAudioLink m_slamAudioLink = null;
    [SerializeField][MasterAudioBusGroup("Menu")] private MasterAudioLink m_panelSlideAudioLink = null;
    [SerializeField][MasterAudioBusGroup("Menu")] private MasterAudioLink m_nextButtonSlideAudioLink = null;
    [SerializeField][MasterAudioBusGroup("Menu")] private MasterAudioLink m_highScoreAudioLink = null;
    #endregion

    [SerializeField] private UISpawnTravellers m_coinTravellers = null;
    [SerializeField] private UISpawnTravellers m_gemTravellers = null;
	#endregion

	#region Public Functions
	/// <summary>
	/// Hides the next button before the sequence starts, so it only reappears once every reveal
	/// step has finished.
	/// </summary>
	public void StartAnimating()
    {
        m_button.gameObject.SetActive(false);
		StartCoroutine(RewardsSequence());
	}

    public void PressNext()
    {
        m_nextButtonPressed = true;
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0) == true)
        {
            // Each click adds 0.4 and the value is clamped to 1..5, so ten clicks from 1 reach the
            // cap.
            m_AnimSpeed += 0.4f;
            m_AnimSpeed = Mathf.Clamp(m_AnimSpeed, 1.0f, 5.0f);
        }
    }

    private void OnEnable()
    {
        // Hands this screen's object to the showroom controller each time the screen is enabled.
        m_menuController.m_showroomController.m_jazz = m_jazz;
    }
    #endregion

    #region CoRoutines
    /// <summary>
    /// Reads points from index 0 and rank from index 1 of m_rewardsToGive, so that list must hold
    /// at least two entries.
    /// </summary>
    IEnumerator RewardsSequence()
	{
        //reset

        m_mainResultsHolder.gameObject.SetActive(true);
        m_missionHolder.gameObject.SetActive(false);
        m_missionButton.gameObject.SetActive(false);

        m_cars.Clear();

        // These are hidden by zero scale rather than deactivation. Later steps reveal them by
        // setting the scale back to one.
        m_youWreckedTextTransform.localScale = Vector3.zero;
        m_carsWreckedNumberTransform.localScale = Vector3.zero;
        m_moreCarsTransform.localScale = Vector3.zero;
        m_newBest.SetActive(false);

        RewardInstance rewardPoints = Bootstrap.Instance.RewardManager.m_rewardsToGive[0];
        RewardInstance rewardRank = Bootstrap.Instance.RewardManager.m_rewardsToGive[1];

        int bestScore = Bootstrap.Instance.PlayfabManager.BestScore(rewardPoints.m_whatYouDid);
        m_bestPointsText.text = string.Format(ScriptLocalization.Get("Best"),
            string.Format("{0:n0}", bestScore));
        
        Achievement.Score(Achievement.LEADERBOARD_SCORE, bestScore);
        // The achievement needs 1000 points or more, so a score of 999 does not unlock it.
        if (rewardPoints.m_whatYouDid >= 1000)
        { Achievement.Give(Achievement.COMMA_CLUB); }
        // The cars leaderboard gets the stored lifetime kill total plus this run's kills.
        Achievement.Score(Achievement.LEADERBOARD_CARS, Bootstrap.Instance.PlayfabManager.GetTotalStatistic(PlayfabManager.Statistics.Kills) + Bootstrap.Instance.RewardManager.Killed.Count);

        m_finalPointsText.text = "0";
        m_carsWreckedText.text = string.Empty;

        m_coinsText.text = "+0";
        m_XPText.text = "+0";

        SetUpCars();

        // With a mission pending, the results panel starts offset right by m_xOffset and the
        // mission panel sits centred. Currency is hidden until the two panels swap.
        if (Bootstrap.Instance.MissionManager.CompletedMissionPending == true)
        {
            m_currencyHolder.gameObject.SetActive(false);
            m_missionHolder.gameObject.SetActive(true);
            m_mainResultsHolder.localPosition = Vector3.right * m_xOffset;
            m_missionHolder.localPosition = Vector3.zero;

            m_mission.SetMission(Bootstrap.Instance.MissionManager.CompletedMission, true);

            //wait for menu to finish until we start the sounds and such
            yield return new WaitForSeconds(0.5f);

            m_mission.StartCoroutine(m_mission.ShowTick());

            yield return new WaitForSeconds(0.5f);
            m_missionButton.gameObject.SetActive(true);

            //sit here until give reward pressed;
            while (m_nextButtonPressed == false)
            {
                yield return null;
            }
            m_nextButtonPressed = false;

            // Coin rewards always spawn 20 travellers whatever the amount. Any other type spawns
            // one traveller per unit of RewardAmount.
            if (Bootstrap.Instance.MissionManager.CompletedMission.RewardType == "CN")
            {
                m_coinTravellers.SpawnTravellers(20);
            }
            else
            {
                m_gemTravellers.SpawnTravellers(Bootstrap.Instance.MissionManager.CompletedMission.RewardAmount);
            }
            yield return new WaitForSeconds(0.5f);

            //destinations are hacked into spawntravellers now, but need to add currency at the right time
            Bootstrap.Instance.PlayfabManager.AddCurrency(Bootstrap.Instance.MissionManager.CompletedMission.RewardType, 
                Bootstrap.Instance.MissionManager.CompletedMission.RewardAmount);

            yield return new WaitForSeconds(0.85f);

            // The flag is cleared only after the payout, so this branch runs once per completed
            // mission.
            Bootstrap.Instance.MissionManager.CompletedMissionPending = false;

            
            // All three slide left by m_xOffset together: results from the right to centre, and
            // the mission panel and its button off to the left. MoveObject scales time by
            // m_AnimSpeed, so clicks can finish the slides before the fixed wait below ends.
            StartCoroutine(MoveObject(Vector3.right * m_xOffset, Vector3.zero, m_mainResultsHolder, m_missionSequenceMoveTime, m_moveCurve, false));
            StartCoroutine(MoveObject(Vector3.zero, Vector3.left * m_xOffset, m_missionHolder, m_missionSequenceMoveTime, m_moveCurve, false));
            StartCoroutine(MoveObject(Vector3.zero, Vector3.left * m_xOffset, m_missionButton, m_missionSequenceMoveTime, m_moveCurve, false));

            yield return new WaitForSeconds(m_missionSequenceMoveTime);

            m_currencyHolder.gameObject.SetActive(true);
        }
        else
        {
            yield return new WaitForSeconds(0.5f);
        }

        int finalScore = rewardPoints.m_whatYouDid;

        float countUpTimer = 0.0f;
        // Lerp clamps its factor, so the count-up lasts 0.5 s at 0 points, 0.75 s at 750 and 1.0 s
        // at 1500 or more.
        float tickUpTime = Mathf.Lerp(0.5f, 1.0f, finalScore / 1500.0f);

        MasterAudioLoopLink countUpLoop = new MasterAudioLoopLink();
        // The loop sound only plays for a non-zero score, and the matching Stop below uses the
        // same test.
        if (finalScore > 0)
        {
            m_countUpAudioLink.PlayLoop(null, ref countUpLoop);
        }

		while (countUpTimer < tickUpTime)
		{
			// All three counters share the same elapsed fraction, so they reach their targets
			// together.
			m_finalPointsText.text = string.Format("{0:n0}", Mathf.RoundToInt(Mathf.Lerp(0.0f, finalScore, countUpTimer / tickUpTime)));
            m_coinsText.text = "+" + Mathf.FloorToInt(Mathf.Lerp(0, Bootstrap.Instance.RewardManager.CoinReward, countUpTimer / tickUpTime));
            // XP is shown without per-kill XP, which the car reveal adds back. For example, with
            // XPReward 100, XPPerKill 10 and 3 kills, this counts to +70.
            m_XPText.text = "+" + Mathf.FloorToInt(Mathf.Lerp(0, (Bootstrap.Instance.RewardManager.XPReward - (Bootstrap.Instance.RewardManager.XPPerKill * Bootstrap.Instance.RewardManager.Killed.Count)), countUpTimer / tickUpTime)).ToString();
            countUpTimer += Time.deltaTime;

            // The pitch curve is evaluated at elapsed seconds, not at the 0..1 fraction.
            countUpLoop.SetPitch(m_countUpPitchCurve.Evaluate(countUpTimer));

			yield return null;
		}

        m_coinReward = finalScore;
        
		// The loop exits before the fraction reaches 1, so the exact final values are written
		// here.
		m_finalPointsText.text = string.Format("{0:n0}", finalScore);
        m_coinsText.text = "+" + Bootstrap.Instance.RewardManager.CoinReward;
        m_XPText.text = "+" + ((Bootstrap.Instance.RewardManager.XPReward - (Bootstrap.Instance.RewardManager.XPPerKill * Bootstrap.Instance.RewardManager.Killed.Count))).ToString();

        if (finalScore > 0)
        {
            countUpLoop.Stop();
            m_countFinishedAudioLink.Play();
        }

        yield return new WaitForSeconds(0.35f);
		// A new best adds a 0.2 s pause, the banner, camera shake, two particle bursts and sound,
		// then a 1.5 s hold.
		if (Bootstrap.Instance.PlayfabManager.IsBestScore(rewardPoints.m_whatYouDid))
		{
			yield return new WaitForSeconds(0.2f);
			m_newBest.gameObject.SetActive(true);
            m_cam.ApplyForceEffect(m_camShake);

            // Both effects are cloned under the confetti's parent and placed at world positions,
            // leaving the template objects untouched.
            GameObject newBestConfetti = Instantiate(m_newBestPFX, m_confetti.transform.parent, false);
            newBestConfetti.transform.position = m_newBest.transform.position;
            newBestConfetti.SetActive(true);

			GameObject pfx = Instantiate(m_confetti, m_confetti.transform.parent, false);
			pfx.transform.position = m_confetti.transform.position;
			pfx.SetActive(true);

            m_highScoreAudioLink.Play();
            yield return new WaitForSeconds(1.5f);
		}

        m_youWreckedTextTransform.localScale = Vector3.one;

        if (m_cars.Count > 0)
        {
            m_carsWreckedNumberTransform.localScale = Vector3.one;
        }

        yield return new WaitForSeconds(0.2f);

        // Continuing the example above, XPWithoutCars is 70. Each revealed car then shows 80, 90
        // and 100.
        int XPWithoutCars = (Bootstrap.Instance.RewardManager.XPReward - (Bootstrap.Instance.RewardManager.XPPerKill * Bootstrap.Instance.RewardManager.Killed.Count));
        for (int i = 0; i < m_cars.Count; i++)
        {
            m_slideInAudioLink.Play();

            float timer = 0.0f;

            while (timer < m_carScaleTime)
            {
                // LerpUnclamped lets curve values above 1 overshoot full size for a bounce.
                // Scaling starts from 0.001, the size SetUpCars left the panel at.
                m_cars[i].localScale = Vector3.LerpUnclamped(Vector3.one * 0.001f, Vector3.one, m_carScaleCurve.Evaluate(timer / m_carScaleTime));
                timer += Time.deltaTime;
                yield return null;
            }
            // In the wrecked-by and self-wrecked cases Killed is empty. The single panel is then
            // revealed with the counter and XP left unchanged.
            if (Bootstrap.Instance.RewardManager.Killed.Count > 0)
            {
                m_carsWreckedText.text = (i + 1).ToString();
                m_XPText.text = "+" + (XPWithoutCars + ((i + 1) * Bootstrap.Instance.RewardManager.XPPerKill));
            }

            
            m_cars[i].localScale = Vector3.one;
            m_cam.ApplyForceEffect(m_camShake);

			GameObject pfx = Instantiate(m_pfx, m_pfx.transform.parent, false);
			// The burst is raised 0.3 units above the panel's position.
			pfx.transform.position = m_cars[i].transform.position + new Vector3(0.0f, 0.3f, 0.0f);
			pfx.SetActive(true);

            m_slamAudioLink.Play();
            yield return new WaitForSeconds(0.1f);
        }

        // Only three car panels exist, so extra kills get a single "more" badge. With 5 kills it
        // shows 2 more, the counter jumps to 5 and XP to the full XPReward.
        if (Bootstrap.Instance.RewardManager.Killed.Count > 3)
        {
            float timer = 0.0f;

            m_moreText.text = string.Format(ScriptLocalization.Get("More"),
                (Bootstrap.Instance.RewardManager.Killed.Count - 3).ToString());

            while (timer < m_carScaleTime)
            {
                m_moreCarsTransform.localScale = Vector3.LerpUnclamped(Vector3.one * 0.001f, Vector3.one, m_carScaleCurve.Evaluate(timer / m_carScaleTime));
                timer += Time.deltaTime;
                yield return null;
            }

            m_cam.ApplyForceEffect(m_camShake);
            m_moreCarsTransform.localScale = Vector3.one;

			GameObject pfx = Instantiate(m_pfx, m_pfx.transform.parent, false);
			pfx.transform.position = m_moreCarsTransform.transform.position;
			pfx.SetActive(true);
            m_carsWreckedText.text = Bootstrap.Instance.RewardManager.Killed.Count.ToString();
            m_XPText.text = "+" + Bootstrap.Instance.RewardManager.XPReward;
        }

        yield return new WaitForSeconds(0.25f);

        m_button.gameObject.SetActive(true);

        while (m_nextButtonPressed == false)
        {
            yield return null;
        }
        m_nextButtonPressed = false;

        // Rewards are committed only after the final next press. The full XPReward is paid,
        // including per-kill XP.
        Bootstrap.Instance.PlayfabManager.AddXP(Bootstrap.Instance.RewardManager.XPReward);

        m_xpField.AnimateBarFill();
        
		// Ad coins are paid alongside the run's coins. The total is then zeroed so a later run
		// does not pay them again.
		Bootstrap.Instance.PlayfabManager.AddCurrency("CN", Bootstrap.Instance.RewardManager.CoinReward + m_totalAdRewards);
		m_totalAdRewards = 0;

		// The event notification is scheduled only during an active tournament, and only if a
		// per-event key exists or the player earlier asked for notifications.
		if (Bootstrap.Instance.TimedEventsManager.CurrentEvent != null
            && Bootstrap.Instance.TimedEventsManager.CurrentEvent.IsTournament 
            && Bootstrap.Instance.TimedEventsManager.CurrentEvent.IsActive
            && ( PlayerPrefs.HasKey("NOTIFY_" + Bootstrap.Instance.TimedEventsManager.CurrentEvent.m_startDate.ToString(CultureInfo.InvariantCulture)) 
                || Bootstrap.Instance.NotificationManager.AskedState == NotificationManager.NotificationAskedState.AskedWant))
        {
            Bootstrap.Instance.NotificationManager.SetEventNotification();
        }

        yield return new WaitForSeconds(0.5f);

        // Reward data is cleared just before leaving the showroom, once everything above has read
        // it.
        Bootstrap.Instance.RewardManager.Clear();
        m_menuController.ExitShowroom();
    }

	void SetUpCars()
	{
        // Three layouts are possible: up to three cars this run wrecked, the car that wrecked the
        // player, or the player's own car.
        if (Bootstrap.Instance.RewardManager.Killed.Count != 0)
        {
            m_wreckedByText.text = ScriptLocalization.Get("Cars Wrecked:");
            int numCarsToSpawn = Bootstrap.Instance.RewardManager.Killed.Count;

            float xOffset = 0.0f;
            float yOffset = 0.0f;

            float xBasePos = 0.0f;
            float ybasePos = m_carPositionBaseY;

            // Spacing applies only with two or more cars. Negative base offsets centre the row:
            // two cars sit at -X/2 and +X/2, three at -X, 0 and +X.
            if (Bootstrap.Instance.RewardManager.Killed.Count > 1)
            {
                xOffset = m_carPositionXoffset;
                yOffset = m_carPositionYoffset;
            }
            if (Bootstrap.Instance.RewardManager.Killed.Count == 2)
            {
                xBasePos = -m_carPositionXoffset / 2.0f;
                ybasePos = m_carPositionBaseY - (m_carPositionYoffset / 2.0f);
            }
            if (Bootstrap.Instance.RewardManager.Killed.Count > 2)
            {
                xBasePos = -m_carPositionXoffset;
                ybasePos = m_carPositionBaseY - m_carPositionYoffset;
            }

            // Only the first three kills get panels. Any remaining kills are represented by the
            // "more" badge in RewardsSequence.
            for (int i = 0; i < Mathf.Min(3, Bootstrap.Instance.RewardManager.Killed.Count); ++i)
			{
				Car oldCar = m_rewardController.GetCar(Bootstrap.Instance.RewardManager.Killed[i]);

				UICarSubMenu subMenu = Instantiate(m_carContainer, m_carContainer.transform.parent, false);
				subMenu.gameObject.SetActive(true);
				// The existing car object is reparented into the panel's mesh holder and centred,
				// rather than being copied.
				oldCar.transform.SetParent(subMenu.m_carMesh);
                oldCar.transform.localPosition = Vector3.zero;
                oldCar.m_steerOverride = 45.0f;
				oldCar.ForMaskedUIList = true;

                subMenu.m_carMesh.localRotation = Quaternion.AngleAxis(m_carRotation, Vector3.up);

				subMenu.transform.localPosition = new Vector3(xBasePos + (i * xOffset), ybasePos + (i * yOffset), 0.0f);

				subMenu.SetUp(oldCar.m_carDefinition.m_playerName, true, Vector3.one * 0.75f);
                // Panels start at 0.001 scale and stay there until RewardsSequence scales them in.
                subMenu.transform.localScale = Vector3.one * 0.001f;

				m_cars.Add(subMenu.transform);
			}

		}
		else if (m_rewardController.GetCar(Bootstrap.Instance.RewardManager.Killer) != null)
		{
            m_wreckedByText.text = ScriptLocalization.Get("Wrecked By:");
			Car killerCar = m_rewardController.GetCar(Bootstrap.Instance.RewardManager.Killer);

			UICarSubMenu subMenu = Instantiate(m_carContainer, m_carContainer.transform.parent, false);
			subMenu.gameObject.SetActive(true);
			killerCar.transform.SetParent(subMenu.m_carMesh);
            killerCar.transform.localPosition = Vector3.zero;
            killerCar.m_steerOverride = 45.0f;
			killerCar.ForMaskedUIList = true;
			subMenu.m_carMesh.localRotation = Quaternion.AngleAxis(m_carRotation, Vector3.up);

            subMenu.transform.localPosition = new Vector3(0.0f, m_carPositionBaseY, 0.0f);

            subMenu.SetUp(killerCar.m_carDefinition.m_playerName, true, Vector3.one * 0.75f);
            subMenu.transform.localScale = Vector3.one * 0.001f;

			m_cars.Add(subMenu.transform);
		}
		else
		{
			m_wreckedByText.text = ScriptLocalization.Get("You Wrecked Yourself!");
			Car ownCar = m_rewardController.GetCar(Bootstrap.Instance.InventoryManager.CurrentCar);

			UICarSubMenu subMenu = Instantiate(m_carContainer, m_carContainer.transform.parent, false);
			subMenu.gameObject.SetActive(true);
			ownCar.transform.SetParent(subMenu.m_carMesh);
			ownCar.transform.localPosition = Vector3.zero;
			// The player's own car gets a random steer angle in -45..45, while wrecked or killer
			// cars are fixed at 45.
			ownCar.m_steerOverride = Random.Range(-45.0f, 45.0f); ;
			ownCar.ForMaskedUIList = true;
			subMenu.m_carMesh.localRotation = Quaternion.AngleAxis(m_carRotation, Vector3.up);
            subMenu.transform.localPosition = new Vector3(0.0f, m_carPositionBaseY, 0.0f);
            subMenu.SetUp(ownCar.m_carDefinition.m_playerName, true, Vector3.one * 0.75f);
            subMenu.transform.localScale = Vector3.one * 0.001f;

            m_cars.Add(subMenu.transform);
		}
	}

    /// <summary>
    /// Entry point for ad-reward coins; starts the coin count-up alongside any running sequence.
    /// </summary>
    public void StartTickupAdReward(int amount)
    {
        StartCoroutine(TickupCoinReward(amount));
    }

    IEnumerator TickupCoinReward(int amount)
    {
        yield return new WaitForSeconds(0.5f);

        float countUpTimer = 0.0f;
        float finalScore = amount + m_coinReward;
        // The duration depends only on the added amount, not the base. For example, 300 coins take
        // 0.6 s.
        float tickUpTime = Mathf.Lerp(0.5f, 1.0f, amount / 1500.0f);

        MasterAudioLoopLink loop = new MasterAudioLoopLink();
        m_countUpAudioLink.PlayLoop(null, ref loop);

        while (countUpTimer < tickUpTime)
        {
            // Counts from the current base to base plus amount, so repeated ad rewards continue
            // from the last shown total.
            m_coinsText.text = "+" + Mathf.FloorToInt(Mathf.Lerp(m_coinReward, finalScore, countUpTimer / tickUpTime));
            countUpTimer += Time.deltaTime;

            loop.SetPitch(m_countUpPitchCurve.Evaluate(countUpTimer));

            yield return null;
        }


        m_coinsText.text = "+" + finalScore;
        m_coinReward += amount;
        // The base grows so a later ad reward starts from here. The running total is what
        // RewardsSequence pays out.
        m_totalAdRewards += amount;

        loop.Stop();
        m_countFinishedAudioLink.Play();
    }
	#endregion

	#region Animations
	/// <summary>
	/// Tweens localPosition along a curve with a slide sound chosen by isNextButton. Clicks shorten
	/// it through m_AnimSpeed.
	/// </summary>
	IEnumerator MoveObject(Vector3 start, Vector3 end, Transform objectToMove, float time, AnimationCurve curve, bool isNextButton)
	{
        if (isNextButton == true)
        {
            m_nextButtonSlideAudioLink.Play();
        }
        else
        {
            m_panelSlideAudioLink.Play();
        }

		float timer = 0.0f;

		while (timer < time)
		{
            objectToMove.localPosition = Vector3.LerpUnclamped(start, end, curve.Evaluate(timer / time));
			timer += Time.deltaTime * m_AnimSpeed;
			yield return null;
		}

        // Snaps to the end position, since the loop exits before the curve reaches the last point.
        objectToMove.localPosition = end;
	}

	/// <summary>
	/// Doubles the car mesh scale and sets its rotation once, then waits m_carScaleTime scaled by
	/// m_AnimSpeed.
	/// </summary>
	IEnumerator ScaleCar(UICarSubMenu menu, bool isWreckedBy)
	{
		float timer = 0.0f;
		menu.m_carMesh.transform.localScale = menu.m_carMesh.transform.localScale * 2.0f;
		menu.m_carMesh.transform.localRotation = Quaternion.AngleAxis(m_carRotation, Vector3.up);
		while (timer < m_carScaleTime)
		{
			timer += Time.deltaTime * m_AnimSpeed;

			yield return null;
		}
	}

    public void Share()
    {
        StartCoroutine(InternalShare());
    }

    /// <summary>
    /// Shows the logo and hides the listed UI, raises anti-aliasing and shadow quality, captures
    /// after rendering, then restores all of it.
    /// </summary>
    IEnumerator InternalShare()
    {
        m_gameLogo.SetActive(true);
        for (int i = 0; i < m_removeUI.Length; ++i)
        {
            m_removeUI[i].SetActive(false);
        }

        int aa = QualitySettings.antiAliasing;
        ShadowResolution sr = QualitySettings.shadowResolution;
        QualitySettings.antiAliasing = 8;
        QualitySettings.shadowResolution = ShadowResolution.VeryHigh;
        // The capture waits for end of frame, so the frame is drawn with the UI hidden and the
        // higher quality settings.
        yield return new WaitForEndOfFrame();
        int size = Mathf.Min(UnityEngine.Screen.height, Screen.width);
        string shareMessage = string.Format(ScriptLocalization.Get("Results Share Message"),
               Bootstrap.Instance.RewardManager.m_rewardsToGive[0].m_whatYouDid.ToString());
        print(shareMessage);
        
        // The capture is a centred square of side min(width, height). At 1920x1080 that is a 1080
        // square starting at x 420, y 0.
        string path = EasyMobile.MobileNativeShare.ShareScreenshot((Screen.width - size) / 2, (Screen.height - size) / 2, size, size, "ss", shareMessage);
        Debug.LogFormat("Screenshot saved at {0}", path);

        QualitySettings.antiAliasing = aa;
        QualitySettings.shadowResolution = sr;
        for (int i = 0; i < m_removeUI.Length; ++i)
        {
            m_removeUI[i].SetActive(true);
        }
        m_gameLogo.SetActive(false);
    }
	#endregion
}

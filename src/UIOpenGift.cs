/*
 * Runs the daily gift screen, where the player either opens the gift or sells it. Awake records
 * each panel's rest position, and OnEnable and Reset put everything back to those positions.
 * BeginSequence plays the open animation while DailyRewardManager claims a reward; its callback
 * fills m_claimedReward and raises m_gotServerResult, and the coroutine polls that flag. Collect
 * then grants coins or gems, or hands over to the car screen. SellGift runs the sell path the same
 * way and ends with the crusher animation and a stamp. The canvas group blocks input while a
 * sequence is animating and unblocks it when the sequence ends or fails.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class UIOpenGift : MonoBehaviour
{
    [Header("CarCollect")]
    [SerializeField] StoredCar m_awardedCar;
    [SerializeField] UICarSequence m_carSequence;
    [SerializeField] CarCategories m_carCategoryList;

    [Header("Menu Setup")]
    [SerializeField] WallController m_wallController;
    [SerializeField] MenuController m_menuController;
    [SerializeField] UIShowroomController m_showRoomController;
    [Header("Major Menu Part HookUps")]
    [SerializeField] GameObject m_prePurchaseMenu;
    /// <summary>
    /// Rest position recorded in Awake; Reset restores it, and the slide animations use it as one
    /// end of their lerp. The fields below follow the same pattern.
    /// </summary>
    Vector3 m_prePurchaseMenuPos;

    [SerializeField] GameObject m_bigSpinnerParent;
    Vector3 m_bigSpinnerStartPos;

    [SerializeField] GameObject m_postPurchaseMenu;
    Vector3 m_postPurchaseMenuPos;

    [SerializeField] GameObject m_postSellMenu;
    Vector3 m_postSellMenuPos;

    [SerializeField] Transform m_confettiNode;
    [SerializeField] GameObject m_confettiPFX;

    [SerializeField] Text m_desireHeading;
    /// <summary>
    /// Indexed by reward.Desirability, so it needs an entry for every desirability value a claimed
    /// reward can carry.
    /// </summary>
    [SerializeField] string[] m_desireStrings;

    [SerializeField] UISpawnTravellers m_coinTravellers;
    [SerializeField] UISpawnTravellers m_gemTravellers;

    [SerializeField] GameObject m_loadingSwirl;


    [SerializeField] GameObject m_notifyButton;
    [SerializeField] GameObject m_notifyButtonSell;


    [Header("Error Handling")]
    [SerializeField] UIBlockingMessageManager m_messageManager;
    [SerializeField] UIMenuGenericMessagePopUp m_errorMessage;

    [Header("Canvas Controller HookUp")]
    [SerializeField] CanvasGroup m_canvasGroup;

    [Header("AnimationSettings")]
    [SerializeField] AnimationCurve m_moveMenuCurve;
    [SerializeField] float m_moveMenuTime;
    [SerializeField] Vector3 m_moveMenuOffset;
    [SerializeField] float m_openItemAfterTime;
    [SerializeField] float m_waitAfterGlow;
    [SerializeField] float m_slideMenuAfterTime;
    [SerializeField] float m_minSpinUpTime;

    [Header("AgainSettings")]
    [SerializeField] float m_againTime;

    // OpenPrize Values
    [SerializeField] UIBigSpinner m_spinner;
    InventoryManager.ItemGroup m_partType;

    [Header("Sell Box")]
    [SerializeField] Text m_sellPriceText;
    [SerializeField] GameObject m_smashPFX;
    [SerializeField] Transform m_leftCrusher;
    [SerializeField] Transform m_rightCrusher;
    [SerializeField] UIRewardStamp m_rewardStamp;
    [SerializeField] float m_crusherTime;
    [SerializeField] UICameraShakeable m_cameraShaker;
    [SerializeField] ForceEffect m_forceEffect;
    /// <summary>
    /// Stamps made by the sell sequence; Reset destroys them so repeat sells do not pile up.
    /// </summary>
    [Header("Prizes")] List<UIRewardStamp> m_stamps = new List<UIRewardStamp>();

    [Header ("Audio")]
    [MasterAudioBusGroup("Menu")]
    [SerializeField] MasterAudioLink m_introAudioLink;

    [MasterAudioBusGroup("Menu")]
    [SerializeField] MasterAudioLink m_sellRewardAudioLink;

    [MasterAudioBusGroup("Menu")]
    [SerializeField] MasterAudioLink m_crusherMoveAudioLink;

    [MasterAudioBusGroup("Menu")]
    [SerializeField] MasterAudioLink m_crusherSlamAudioLink;

    [MasterAudioBusGroup("Menu")]
    [SerializeField] MasterAudioLink m_confettiAudioLink;

    [MasterAudioBusGroup("Menu")]
    [SerializeField] MasterAudioLink m_badAudioLink;

    string itemString;
    /// <summary>
    /// Written by both server callbacks and polled by both sequences, so it has to be cleared
    /// before each request: OnEnable clears it for a claim and SellGift clears it for a sale.
    /// </summary>
    bool m_gotServerResult;
    bool m_sellSuccessful;

    /// <summary>
    /// Stays null unless a claim succeeds, so a null value after the server answers means the claim
    /// failed.
    /// </summary>
    DailyRewardManager.Reward m_claimedReward;

    /// <summary>
    /// Awake runs once, so these are the positions the panels have before any animation moves them.
    /// </summary>
    void Awake ( )
    {
        m_prePurchaseMenuPos = m_prePurchaseMenu.transform.localPosition;
        m_bigSpinnerStartPos = m_bigSpinnerParent.transform.localPosition;
        m_postPurchaseMenuPos = m_postPurchaseMenu.transform.localPosition;
        m_postSellMenuPos = m_postSellMenu.transform.localPosition;
    }

    /// <summary>
    /// When Bootstrap is missing, the early return skips Reset, so the panels stay wherever they
    /// were last left.
    /// </summary>
    void OnEnable ( )
    {
        transform.localPosition = Vector3.zero;
        m_bigSpinnerParent.transform.localPosition = m_bigSpinnerStartPos;
        m_claimedReward = null;
        m_gotServerResult = false;

        if (Bootstrap.Instance == null)
        {
            Debug.LogError("No Daily Reward Manager Set Up Yet!");

            return;
        }

        Reset();

        m_sellPriceText.text = string.Format(I2.Loc.ScriptLocalization.Get("Sell Gift"), Bootstrap.Instance.DailyRewardManager.SellPrizeGems.ToString());

        m_spinner.Reset();

        // The notification buttons appear only while the player has not yet been asked about daily
        // prize notifications.
        m_notifyButton.SetActive(!Bootstrap.Instance.NotificationManager.HasAskedDailyPrizeNotification);
        m_notifyButtonSell.SetActive(!Bootstrap.Instance.NotificationManager.HasAskedDailyPrizeNotification);
    }

    /// <summary>
    /// Returns the screen to its unopened state. The crushers are parked 1500 units to each side,
    /// the same start points the sell animation lerps from.
    /// </summary>
    public void Reset ( )
    {
        m_prePurchaseMenu.SetActive(true);
        m_bigSpinnerParent.SetActive(true);
        m_postPurchaseMenu.SetActive(false);
        m_postSellMenu.SetActive(false);

        m_prePurchaseMenu.transform.localPosition = m_prePurchaseMenuPos;
        m_bigSpinnerParent.transform.localPosition = m_bigSpinnerStartPos;
        m_postPurchaseMenu.transform.localPosition = m_postPurchaseMenuPos;
        m_postSellMenu.transform.localPosition = m_postSellMenuPos;

        m_canvasGroup.blocksRaycasts = true;

        foreach (UIRewardStamp rs in m_stamps)
        {
            Destroy(rs.gameObject);
        }
        m_stamps.Clear();

        m_leftCrusher.localPosition = Vector3.left * 1500;
        m_rightCrusher.localPosition = Vector3.right * 1500;

        m_spinner.m_backingImages.Clear();
    }

    public void BeginSequence ( )
    {
        // The coroutine runs on this component, so deactivating this object stops it.
        StartCoroutine(OpenGiftSequence());
    }

    /// <summary>
    /// On failure it only raises the flag and leaves m_claimedReward null, and OpenGiftSequence
    /// treats that as an error. The stop index tells the spinner where to land.
    /// </summary>
    void ClaimMyReward ( bool success, DailyRewardManager.Reward reward, int index )
    {
        if (success)
        {
            m_claimedReward = reward;
            m_spinner.m_stopIndex = index;
            m_desireHeading.text = I2.Loc.ScriptLocalization.Get(m_desireStrings[reward.Desirability]);
        }

        // Raised last, so the polling loop never sees the flag before the reward data is stored.
        m_gotServerResult = true;
    }

    IEnumerator OpenGiftSequence ( )
    {
        float timer = 0;

        m_canvasGroup.blocksRaycasts = false;

        m_spinner.StartSpin();

        //move menu up
        while (timer < m_moveMenuTime)
        {
            // LerpUnclamped lets the curve overshoot past either end. For example, with
            // m_moveMenuTime at 0.5, a timer of 0.25 samples the curve at 0.5.
            m_prePurchaseMenu.transform.localPosition = Vector3.LerpUnclamped(m_prePurchaseMenuPos, m_moveMenuOffset, m_moveMenuCurve.Evaluate(timer / m_moveMenuTime));

            timer += Time.deltaTime;
            yield return null;
        }

        // The loop ends on the last frame before t reaches 1, so the final position is set exactly
        // here.
        m_prePurchaseMenu.transform.localPosition = m_moveMenuOffset;

        // get reward from server

        timer = 0;

        // The timer restarts here, so the time spent waiting for the server counts toward
        // m_minSpinUpTime.
        m_loadingSwirl.SetActive(true);

        Bootstrap.Instance.DailyRewardManager.ClaimReward(ClaimMyReward);

        while (!m_gotServerResult)
        {
            timer += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        // Failure path: show the error, restore input, stop this component's coroutines and leave
        // the showroom.
        if (m_claimedReward == null)
        {
            Debug.LogError("Could not find a reward");

            m_messageManager.CreatePrefilledMessage(m_errorMessage);

            m_canvasGroup.blocksRaycasts = true;
            StopAllCoroutines();
            m_showRoomController.ExitShowroom();

            yield break;
        }


        m_loadingSwirl.SetActive(false);



        if (Bootstrap.Instance.NotificationManager.HasAskedDailyPrizeNotification)
        {
            Bootstrap.Instance.NotificationManager.UpdateNotifications();
        }

        // Waits only for what is left of the minimum spin time. For example, if the minimum is 2s
        // and the server took 1.5s, this waits about 0.5s more.
        while (timer < m_minSpinUpTime)
        {
            timer += Time.deltaTime;
            yield return null;
        }

        m_prePurchaseMenu.SetActive(false);
        m_postPurchaseMenu.SetActive(true);
        // The post-purchase menu starts at the raised offset and later slides down to its rest
        // position.
        m_postPurchaseMenu.transform.localPosition = m_moveMenuOffset;

        m_spinner.EndSpin();

        // EndSpin only starts the spinner's stop; this loop waits until the spinner clears
        // m_spinning.
        while (m_spinner.m_spinning)
        {
            yield return null;
        }

        // Any desirability above zero gets confetti and its sound; zero gets the bad sound
        // instead.
        if (m_claimedReward.Desirability > 0)
        {
            GameObject pfx = Instantiate(m_confettiPFX, m_confettiNode.parent, false);
            pfx.transform.position = m_confettiNode.position;
            m_confettiAudioLink.Play();
        }
        else
        {
            m_badAudioLink.Play();
        }

        yield return new WaitForSeconds(1f);

        timer = 0;

        while (timer < m_moveMenuTime)
        {
            m_postPurchaseMenu.transform.localPosition = Vector3.LerpUnclamped(m_moveMenuOffset, m_postPurchaseMenuPos, m_moveMenuCurve.Evaluate(timer / m_moveMenuTime));

            timer += Time.deltaTime;
            yield return null;
        }

        m_postPurchaseMenu.transform.localPosition = m_postPurchaseMenuPos;

        m_canvasGroup.blocksRaycasts = true;
    }

    /// <summary>
    /// Needs a successful claim, because it reads m_claimedReward without a null check. Coin
    /// rewards choose how many travellers to spawn by bands: under 10 coins gives 1, under 5000
    /// gives 20, and anything else gives 50, so 250 coins spawns 20.
    /// </summary>
    public void Collect ( )
    {
        Debug.Log("Collecting Prize:" + m_claimedReward.Type.ToString());

        if (m_claimedReward.Type == DailyRewardManager.Reward.RewardType.Coins)
        {
            if (m_claimedReward.CoinOrGemValue < 10)
            {
                m_coinTravellers.SpawnTravellers(1);
            }
            else if (m_claimedReward.CoinOrGemValue < 5000)
            {
                m_coinTravellers.SpawnTravellers(20);
            }
            else
            {
                m_coinTravellers.SpawnTravellers(50);
            }

            // The credit coroutine runs on Bootstrap, so it keeps going after ExitShowroom
            // deactivates this screen.
            Bootstrap.Instance.StartCoroutine(AddCurrency("CN", m_claimedReward.CoinOrGemValue));

            m_showRoomController.ExitShowroom(true);
        }
        else if (m_claimedReward.Type == DailyRewardManager.Reward.RewardType.Gems)
        {
            // Gem rewards spawn one traveller per gem.
            m_gemTravellers.SpawnTravellers(m_claimedReward.CoinOrGemValue);

            Bootstrap.Instance.StartCoroutine(AddCurrency("GM", m_claimedReward.CoinOrGemValue));

            m_showRoomController.ExitShowroom(true);
        }
        else if (m_claimedReward.Type == DailyRewardManager.Reward.RewardType.Car)
        {
            Debug.Log("Collecting Car");
            StartCoroutine(TransitionToCarScreen());

            //scroll in and open it up
        }
    }
    /// <summary>
    /// Over 0.5s the car screen slides down from y=16 to zero while this panel slides up to y=16.
    /// The unlock coroutine has to start on the car sequence's own component before this object is
    /// deactivated, because deactivating it stops this coroutine.
    /// </summary>
    IEnumerator TransitionToCarScreen ( )
    {
        m_carSequence.Reset();
        m_carSequence.SetUpScreen(m_carCategoryList.GetCategory(m_claimedReward.CarShopCategory.ToString()));
        m_carSequence.gameObject.SetActive(true);

        m_carSequence.m_prePurchaseMenu.SetActive(false);

        Vector3 offScreenPos = new Vector3(0f, 16, 0f);

        m_carSequence.transform.localPosition = offScreenPos;
        float timer = 0f;

        while (timer < 0.5f)
        {
            m_carSequence.transform.localPosition = Vector3.Lerp(offScreenPos, Vector3.zero, timer / 0.5f);
            transform.localPosition = Vector3.Lerp(Vector3.zero, offScreenPos, (timer / 0.5f));
            timer += Time.deltaTime;
            yield return null;
        }

        m_carSequence.transform.localPosition = Vector3.zero;
        transform.localPosition = offScreenPos;

        m_carSequence.StartCoroutine(m_carSequence.UnlockSequence(false, true, m_claimedReward.m_car));
        gameObject.SetActive(false);

    }

    /// <summary>
    /// Waits 0.7s, then credits the amount through PlayfabManager under the given currency id.
    /// </summary>
    IEnumerator AddCurrency ( string id, int amount )
    {
        yield return new WaitForSeconds(0.7f);
        Bootstrap.Instance.PlayfabManager.AddCurrency(id, amount);
    }


    public void SellGift ( )
    {
        m_gotServerResult = false;
        m_canvasGroup.blocksRaycasts = false;
        m_loadingSwirl.SetActive(true);

        StartCoroutine(SellGiftSequence());
    }

    /// <summary>
    /// The int argument is not used; only the success flag is stored, and it is stored before the
    /// flag is raised.
    /// </summary>
    void AttemptSell (bool success, int i)
    {
        m_sellSuccessful = success;

        m_gotServerResult = true;
    }

    IEnumerator SellGiftSequence ( )
    {
        float timer = 0;
        m_canvasGroup.blocksRaycasts = false;

        m_introAudioLink.Play();

        //move menu up
        while (timer < m_moveMenuTime)
        {
            m_prePurchaseMenu.transform.localPosition = Vector3.LerpUnclamped(m_prePurchaseMenuPos, m_moveMenuOffset, m_moveMenuCurve.Evaluate(timer / m_moveMenuTime));
            // Along with the menu, the spinner moves from its start position to the panel centre.
            m_bigSpinnerParent.transform.localPosition = Vector3.LerpUnclamped(m_bigSpinnerStartPos, Vector3.zero, m_moveMenuCurve.Evaluate(timer / m_moveMenuTime));

            timer += Time.deltaTime;
            yield return null;
        }

        Bootstrap.Instance.DailyRewardManager.SellReward(AttemptSell);

        while (!m_gotServerResult)
        {
            timer += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        // The failure path is the same as the one in OpenGiftSequence.
        if (!m_sellSuccessful)
        {
            Debug.LogWarning("Failed to sell gift");
            m_messageManager.CreatePrefilledMessage(m_errorMessage);
            m_canvasGroup.blocksRaycasts = true;
            StopAllCoroutines();
            m_showRoomController.ExitShowroom();
            yield break;
        }

        m_loadingSwirl.SetActive(false);

        yield return new WaitForSeconds(0.5f);

        m_crusherMoveAudioLink.Play();

        timer = 0f;
        while (timer < m_crusherTime)
        {
            // The crushers close linearly from ±1500 to zero over m_crusherTime.
            m_leftCrusher.localPosition = Vector3.Lerp(Vector3.left * 1500, Vector3.zero, timer / m_crusherTime);
            m_rightCrusher.localPosition = Vector3.Lerp(Vector3.right * 1500, Vector3.zero, timer / m_crusherTime);

            timer += Time.deltaTime;
            yield return null;
        }

        m_leftCrusher.localPosition = Vector3.zero;
        m_rightCrusher.localPosition = Vector3.zero;
       
        // Once the crushers meet, the spinner is hidden, the camera shakes and the slam sound
        // plays.
        m_bigSpinnerParent.SetActive(false);
        m_cameraShaker.ApplyForceEffect(m_forceEffect, 1);

        m_crusherSlamAudioLink.Play();

        // A clone of the smash effect template, placed under the template's parent and activated.
        GameObject pfx = Instantiate(m_smashPFX, m_smashPFX.transform.parent, false);
        pfx.SetActive(true);

        yield return new WaitForSeconds(1);

        // The stamp is tracked in m_stamps so that Reset can destroy it.
        UIRewardStamp rs = Instantiate(m_rewardStamp, m_rewardStamp.transform.parent, false);
        rs.gameObject.SetActive(true);
        rs.ShowStamp(2, 2);
        m_stamps.Add(rs);
        m_sellRewardAudioLink.Play();

        yield return new WaitForSeconds(1);

        m_canvasGroup.blocksRaycasts = true;

        timer = 0;

        m_postSellMenu.SetActive(true);

        while (timer < m_moveMenuTime)
        {
            m_postSellMenu.transform.localPosition = Vector3.LerpUnclamped(m_moveMenuOffset, m_postPurchaseMenuPos, m_moveMenuCurve.Evaluate(timer / m_moveMenuTime));

            timer += Time.deltaTime;
            yield return null;
        }

        m_postSellMenu.transform.localPosition = m_postSellMenuPos;

        m_canvasGroup.blocksRaycasts = true;
    }
}

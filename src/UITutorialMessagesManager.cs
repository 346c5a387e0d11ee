/*
 * Runs a scripted tutorial as messages shown one at a time in array order. MessageFlow starts the
 * next ShowMessage coroutine whenever m_messageShowing turns false. Each ShowMessage may wait for
 * an enter trigger, runs its onEnter action, waits its delay, scales and rotates the message in,
 * waits for an exit trigger or a fixed time, animates out and runs its onExit action. Game code
 * calls the Respond methods, which set the shared m_triggered flag when the current message is
 * waiting on that event; the same flag serves both waits and is cleared after each.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;

public class UITutorialMessagesManager : MonoBehaviour
{
    [System.Serializable]
    public class TutorialMessage
    {
        /// <summary>
        /// Events a message can wait on; Boost, Points, ShopEnter and Shoot are matched against the
        /// exit trigger, ShopExit and Token against the enter trigger.
        /// </summary>
        public enum TriggerAction
        {
            None,
            Boost,
            Points,
            ShopEnter,
            ShopExit,
            Shoot,
            Token
        }

        /// <summary>
        /// Side effects run by RunAction when a message starts or finishes; None does nothing.
        /// </summary>
        public enum ExtraAction
        {
            None,
            ShowBoost,
            GiveToken,
            RemoveLetterbox,
            ShowHelp,
            ShowLeaderboad
        }

        public string m_name;
        public Transform m_message;
        /// <summary>
        /// Display time, used only when the exit trigger is None.
        /// </summary>
        public float m_timeOnScreen;
        /// <summary>
        /// Added to m_newMessageDelay for every message after the first, which uses m_initialDelay
        /// alone.
        /// </summary>
        public float m_extraDelay;
        public TriggerAction m_triggerEnterAction;
        [FormerlySerializedAs("m_extraAction")]
        public TriggerAction m_triggerExitAction;
        [FormerlySerializedAs("m_extraAction")]
        public ExtraAction m_onEnter;
        public ExtraAction m_onExit;
    }

    [SerializeField] private TutorialMessage[] m_messages;

    public bool m_triggered;
    /// <summary>
    /// True from the start of a message until it finishes or is skipped; MessageFlow waits for it
    /// to turn false.
    /// </summary>
    public bool m_messageShowing;

    /// <summary>
    /// Set when the shop is entered while the current message is not waiting for ShopEnter; later
    /// shop-related messages are then skipped or not held.
    /// </summary>
    private bool m_beenInShop;

    [Header("Animation")]
    [SerializeField] private float m_initialDelay;
    [SerializeField] private float m_newMessageDelay;
    [SerializeField] private float m_animateTime;
    [SerializeField] private AnimationCurve m_scaleCurve;
    [SerializeField] private float m_rotationAmount;
    [SerializeField] private AnimationCurve m_zRotation;

    [SerializeField] private Transform m_letterbox;
    [SerializeField] private CanvasGroup m_stopnGoHelpers;
    [SerializeField] private CanvasGroup m_leaderboard;

    [SerializeField, MasterAudioBusGroup(busGroupNames="Interface")] private MasterAudioLink m_whooshSFX;

    private TutorialMessage m_currentMessage;

    private int m_pointsCollected;

    private int m_shotsCounted;

    /// <summary>
    /// All messages start hidden; MessageFlow shows m_messages[0] unconditionally, so the array
    /// needs at least one entry.
    /// </summary>
    private void Start()
    {
        foreach(TutorialMessage message in m_messages)
        {
            message.m_message.gameObject.SetActive(false);
        }
        StartCoroutine(MessageFlow());

        m_stopnGoHelpers.gameObject.SetActive(false);
        m_leaderboard.alpha = 0;
        m_letterbox.gameObject.SetActive(true);
    }

    private IEnumerator MessageFlow()
    {
        int currMessage = 0;
        StartCoroutine(ShowMessage(m_messages[currMessage], m_initialDelay));
        currMessage++;
        m_messageShowing = true;
        // Polls each frame; once every message has been started the loop ends, while the last
        // ShowMessage keeps running on its own.
        while (currMessage < m_messages.Length)
        {
            if(!m_messageShowing)
            {
                m_messageShowing = true;
                StartCoroutine(ShowMessage(m_messages[currMessage], m_newMessageDelay + m_messages[currMessage].m_extraDelay));
                currMessage++;
            }
            yield return null;
        }
    }

    private void RunAction(TutorialMessage.ExtraAction action)
    {
        if(action == TutorialMessage.ExtraAction.ShowBoost)
        {
            Game.Instance.BoostButtonEnabled = true;
        }
        else if(action == TutorialMessage.ExtraAction.GiveToken)
        {
            // The token is made ready 6.5 seconds after the action runs, through the local player
            // car.
            StartCoroutine(SpawnToken(6.5f));
        }
        else if(action == TutorialMessage.ExtraAction.RemoveLetterbox)
        {
            StartCoroutine(RemoveLetterbox());
        }
        else if(action == TutorialMessage.ExtraAction.ShowHelp)
        {
            StartCoroutine(ShowAndFlashStopNGo());
        }
        else if(action == TutorialMessage.ExtraAction.ShowLeaderboad)
        {
            StartCoroutine(FadeInLeaderboard());
        }
    }

    private IEnumerator SpawnToken(float time)
    {
        yield return new WaitForSeconds(time);
        Car.LocalPlayerCar.NextTokenReady = true;
    }

    private IEnumerator ShowMessage(TutorialMessage message, float delay)
    {
        // in shop already
        if (m_beenInShop && message.m_triggerExitAction == TutorialMessage.TriggerAction.ShopEnter)
        {
            m_messageShowing = false;
            yield break;
        }

        m_messageShowing = true;
        m_currentMessage = message;
        // Discard any trigger that fired before this message became current.
        m_triggered = false;
        bool useEnterTrigger = true;
        // A ShopExit enter trigger is not awaited when the player has been in the shop and is
        // already outside, since that exit has happened.
        if(m_beenInShop && !Car.LocalPlayerCar.InShop && message.m_triggerEnterAction == TutorialMessage.TriggerAction.ShopExit)
        {
            useEnterTrigger = false;
        }
        if(useEnterTrigger && message.m_triggerEnterAction != TutorialMessage.TriggerAction.None)
        {
            while (!m_triggered)
            {
                yield return null;
            }
            m_triggered = false;
        }

        // Points count from zero only after the enter wait, so points scored earlier do not count
        // towards the 35.
        if(message.m_triggerExitAction == TutorialMessage.TriggerAction.Points)
        {
            m_pointsCollected = 0;
        }

        RunAction(message.m_onEnter);

        // The delay runs after the enter trigger and onEnter action, spacing the message from the
        // event that released it.
        yield return new WaitForSeconds(delay);
        message.m_message.gameObject.SetActive(true);
        m_whooshSFX.Play();

        float timer = 0f;
        // Animate in: ratio goes from 0 to 1, scaling by the curve and rotating about Z by the
        // curve value times m_rotationAmount; the lines after the loop pin the pose at ratio 1.
        while(timer < m_animateTime)
        {
            float ratio = timer / m_animateTime;
            message.m_message.localScale = Vector3.one * m_scaleCurve.Evaluate(ratio);
            message.m_message.localRotation = Quaternion.AngleAxis(m_zRotation.Evaluate(ratio) * m_rotationAmount, Vector3.forward);
            timer += Time.deltaTime;
            yield return null;
        }
        message.m_message.localScale = Vector3.one * m_scaleCurve.Evaluate(1);
        message.m_message.localRotation = Quaternion.AngleAxis(m_zRotation.Evaluate(1) * m_rotationAmount, Vector3.forward);

        // Wait for the exit trigger, or, when none is set, for m_timeOnScreen seconds.
        if (message.m_triggerExitAction != TutorialMessage.TriggerAction.None)
        {
            while (!m_triggered)
            {
                yield return null;
            }
            m_triggered = false;
        }
        else
        {
            yield return new WaitForSeconds(message.m_timeOnScreen);
        }

        timer = 0f;
        while (timer < m_animateTime)
        {
            // Animate out by running the same curves backwards from 1 to 0.
            float ratio = 1 - (timer / m_animateTime);
            message.m_message.localScale = Vector3.one * m_scaleCurve.Evaluate(ratio);
            message.m_message.localRotation = Quaternion.AngleAxis(m_zRotation.Evaluate(ratio) * m_rotationAmount, Vector3.forward);
            timer += Time.deltaTime;
            yield return null;
        }

        // onExit runs after the out animation; clearing the flag and the current message lets
        // MessageFlow start the next one and makes the Respond methods ignore events.
        RunAction(message.m_onExit);
        message.m_message.gameObject.SetActive(false);
        m_messageShowing = false;
        m_currentMessage = null;
    }

    public void RespondToBoost()
    {
        if(m_currentMessage != null)
        {
            if (m_currentMessage.m_triggerExitAction == TutorialMessage.TriggerAction.Boost)
            {
                m_triggered = true;
            }
        }
    }

    /// <summary>
    /// Adds points only while the current message's exit trigger is Points; the trigger fires once
    /// the total reaches 35, so 20 and then 15 fires on the second call.
    /// </summary>
    public void RespondToPoints(int points)
    {
        if(m_currentMessage != null)
        {
            if(m_currentMessage.m_triggerExitAction == TutorialMessage.TriggerAction.Points && m_messageShowing)
            {
                m_pointsCollected += points;
                if(m_pointsCollected >= 35)
                {
                    m_triggered = true;
                }
            }
        }
    }

    /// <summary>
    /// Entering the shop either releases a message waiting on ShopEnter or records the visit;
    /// either way the stop-and-go helpers are hidden.
    /// </summary>
    public void RespondToShopEnter()
    {
        if(m_currentMessage != null && m_currentMessage.m_triggerExitAction == TutorialMessage.TriggerAction.ShopEnter)
        {
            m_triggered = true;
        }
        else
        {
            m_beenInShop = true;
        }
        StopCoroutine(ShowAndFlashStopNGo());
        m_stopnGoHelpers.gameObject.SetActive(false);
    }

    public void RespondToShopExit()
    {
        if(m_currentMessage != null)
        {
            if(m_currentMessage.m_triggerEnterAction == TutorialMessage.TriggerAction.ShopExit)
            {
                m_triggered = true;
            }
        }
    }

    public void RespondToToken()
    {
        if (m_currentMessage != null)
        {
            if (m_currentMessage.m_triggerEnterAction == TutorialMessage.TriggerAction.Token)
            {
                m_triggered = true;
            }
        }
    }

    public int ShotsCounted
    {
        get
        {
            return m_shotsCounted;
        }
    }

    /// <summary>
    /// Counts shots only while the current message's exit trigger is Shoot and fires at 3; the
    /// count is never reset, and ShotsCounted exposes it.
    /// </summary>
    public void RespondToShoot()
    {
        if (m_currentMessage != null)
        {
            if (m_currentMessage.m_triggerExitAction == TutorialMessage.TriggerAction.Shoot && m_messageShowing)
            {
                m_shotsCounted++;
                if (m_shotsCounted >= 3)
                {
                    m_triggered = true;
                }
            }
        }
    }

    /// <summary>
    /// Grows the letterbox from scale 1 to 2 over 2 seconds, then deactivates it.
    /// </summary>
    private IEnumerator RemoveLetterbox()
    {
        float timer = 0f;
        while(timer < 2f)
        {
            float ratio = timer / 2f;
            m_letterbox.localScale = Vector3.Lerp(Vector3.one, Vector3.one * 2, ratio);
            timer += Time.deltaTime;
            yield return null;
        }
        m_letterbox.gameObject.SetActive(false);
    }

    /// <summary>
    /// Fades the leaderboard alpha from 0 to 1 over 2 seconds.
    /// </summary>
    private IEnumerator FadeInLeaderboard()
    {
        float timer = 0f;
        while (timer < 2f)
        {
            float ratio = timer / 2f;
            m_leaderboard.alpha = ratio;
            timer += Time.deltaTime;
            yield return null;
        }
        m_leaderboard.alpha = 1;
    }

    /// <summary>
    /// Activates the stop-and-go helpers and fades them in over 2 seconds.
    /// </summary>
    private IEnumerator ShowAndFlashStopNGo()
    {
        m_stopnGoHelpers.gameObject.SetActive(true);
        float timer = 0f;
        while (timer < 2f)
        {
            float ratio = timer / 2f;
            m_stopnGoHelpers.alpha = ratio;
            timer += Time.deltaTime;
            yield return null;
        }
        m_stopnGoHelpers.alpha = 1;
    }
}

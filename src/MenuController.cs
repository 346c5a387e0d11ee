/*
 * Runs the main menu scene. It lays out menu objects for landscape or portrait from the camera
 * aspect, moves them between a base position and a showroom offset, and shows the results of
 * Bootstrap services as blocking popups. Start reads one-shot flags left on Bootstrap to choose
 * the opening screen, and subscribes to title-data and disconnect callbacks that OnDestroy removes
 * again. Update re-applies the layout whenever the aspect changes and drives the showroom
 * transition from a countdown timer that the Enter and Exit methods set. Account linking, nickname
 * entry, the rate-me flow and news all report through the shared message manager.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MenuController : MonoBehaviour
{
	/// <summary>
	/// One animated menu object. m_position and m_rotation are its resting placement for one
	/// orientation, and m_showroomOffset is added to m_position to give its place in the showroom.
	/// </summary>
	[System.Serializable]
	public class MenuObjects
	{
		public GameObject m_object;
		public Vector3 m_position;
		public Vector3 m_showroomOffset;
		public Vector3 m_rotation;
	}

    /// <summary>
    /// Objects shown only in landscape. GetWallRotations reads the first entry's rotation, so the
    /// array must not be empty.
    /// </summary>
    [SerializeField] private MenuObjects[] m_landscapeObjects;
    /// <summary>
    /// Portrait counterpart of the landscape array, with the same rule that the first entry must
    /// exist.
    /// </summary>
    [SerializeField] private MenuObjects[] m_portraitObjects;

    [SerializeField] private InputField m_nameEntry;

    /// <summary>
    /// Moved in both orientations with the same curves and timer as the layout objects.
    /// </summary>
    [SerializeField] private MenuObjects m_showcase;

    [SerializeField] private WallController m_wallController;
    [SerializeField] private EventsUI m_eventsUI;
    [SerializeField] private CarWellController m_carwellController;
    public UIBlockingMessageManager m_messageManager;
    [SerializeField] private UIMenuGenericMessagePopUp m_linkAccountsMessage;
    [SerializeField] private UIMenuGenericMessagePopUp m_rateMeMessage;
    [SerializeField] private UIMenuGenericMessagePopUp m_errorMessage;
    [SerializeField] private UIMenuGenericMessagePopUp m_notificationAskPopup;
    [SerializeField] private UIMenuGenericMessagePopUp m_dailyGemsPopup;

    [Header("Showroom Transition Variables")]
    [SerializeField] public UIShowroomController m_showroomController;
    [SerializeField] private AnimationCurve m_enterShowRoomCurve;
    [SerializeField] private AnimationCurve m_exitShowRoomCurve;
    /// <summary>
    /// Full length in seconds of an animated enter or exit. Update divides by it to get the
    /// progress value.
    /// </summary>
    [SerializeField] private float m_showroomTransitionTime;
    /// <summary>
    /// Counts down from m_showroomTransitionTime to zero. Zero means no transition is running.
    /// </summary>
    private float showroomTransitionTimer;
    /// <summary>
    /// True while in the showroom or heading into it. It chooses which curve Update evaluates.
    /// </summary>
    private bool enteringShowroom;
    /// <summary>
    /// Set when the menu opens on the end-of-tutorial screen. It blocks OnTitleDataReceived until
    /// ExitShowroom clears it and replays the check.
    /// </summary>
    private bool isWaitingForTutorial;
    private bool isLandscape = true;
    /// <summary>
    /// Last aspect that Update acted on. Because it starts at 1, the first frame with a non-square
    /// aspect runs the layout again after Start.
    /// </summary>
    private float currentAspect = 1;

    [SerializeField] private GameObject m_backgroundLandscape;
    [SerializeField] private GameObject m_backgroundPortrait;
    [SerializeField] private UIContextualButton m_contextualButton;

    [Header("New Stuff After Update")]
    [SerializeField] private GameObject[] m_newShopItemTags;

    /// <summary>
    /// Seconds of settled time outside the showroom before the first unread news item is shown.
    /// Update sets it to float.MaxValue once it fires, so this path shows news at most once per
    /// menu.
    /// </summary>
    private float m_showNewsTimer = 0.5f;

    private bool m_isAspectChanging;

    private void Start()
    {
        // The coroutine waits 0.05 seconds before touching Bootstrap, so its work lands after the
        // rest of Start.
        StartCoroutine(StartTransition());

        // An aspect of exactly 1 picks neither layout and leaves the objects as they were placed
        // in the scene.
        if (Camera.main.aspect > 1f)
        {
            SetLandscape();
        }
        else if (Camera.main.aspect < 1f)
        {
            SetPortrait();
        }

        if (Bootstrap.Instance != null)
        {
            Bootstrap.Instance.PlayfabManager.TitleDataReceivedCallack += OnTitleDataReceived;
            Bootstrap.Instance.PlayfabManager.DisconnectDataReceivedCallback += OnDisconnectDataReceived;
            Bootstrap.Instance.PlayfabManager.RetriggerDCCheck();
            Bootstrap.Instance.MasterPlaylist.Play("MainMenu", true, true);

            // The flag is cleared as soon as it is read, so the results screen opens only once per
            // request.
            if(Bootstrap.Instance.m_goToRewardsList)
            {
                Bootstrap.Instance.m_goToRewardsList = false;
                EnterEndGame();
                Bootstrap.Instance.PlayfabManager.RequestTitleData();
                Bootstrap.Instance.InventoryManager.UpdateStatsForCar(Bootstrap.Instance.InventoryManager.CurrentCar.m_playfabID);
            }
            // A value of -1 means no tutorial follow-up. Any other value opens the tutorial buy
            // screen and holds back the version and maintenance popups, which ExitShowroom replays
            // later through OnTitleDataReceived.
            if(Bootstrap.Instance.m_tutorialJoinTeam != -1)
            {
                EnterEndOfTutorialBuyScreen();
                isWaitingForTutorial = true;
                // The news timer only counts down outside the showroom, so from this value news
                // would need about 11.5 days of menu time to appear.
                m_showNewsTimer = 1000000f; // don't want to show new content message on news
            }
            else
            {
                if(Bootstrap.Instance.PlayfabManager.IsVersionDeprecated)
                {
                    m_messageManager.CreatePrefilledMessage(m_messageManager.m_updateRequired);
                }
                // The admin and non-admin messages differ only in the button label: admins get
                // "OK" and everyone else gets an empty label.
                if(Bootstrap.Instance.PlayfabManager.IsMaintenanceActive)
                {
                    if(Bootstrap.Instance.PlayfabManager.IsAdmin)
                    {
                        m_messageManager.CreateGenericMessage("Maintenance", "Error", "Maintenance", "OK", null, null);
                    }
                    else
                    {
                        m_messageManager.CreateGenericMessage("Maintenance", "Error", "Maintenance", string.Empty, null, null);
                    }
                }
            }

            // One-shot flag. It is cleared here, and user data is requested again after the
            // disconnect message is shown.
            if(Bootstrap.Instance.m_showDisconnectError)
            {
                Bootstrap.Instance.m_showDisconnectError = false;
                m_messageManager.CreateGenericMessage("Connection", "Error", "Player Disconnected", "OK", null, null);
                Bootstrap.Instance.PlayfabManager.RequestUserData(null);
            }

            // A null or empty nickname both count as missing. The username screen opens with its
            // back button hidden, so SetName is the way out.
            if(Bootstrap.Instance.PlayfabManager.Nickname == string.Empty || Bootstrap.Instance.PlayfabManager.Nickname == null)
            {
                Debug.LogWarning("No display name found");
                m_showroomController.GoToSetUsername();
                m_showroomController.m_userNameBackButton.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Reports the direction flag, not whether the animation has finished. Use IsTransitioning for
    /// that.
    /// </summary>
    public bool IsInShowroom
    {
        get { return enteringShowroom; }
    }

    /// <summary>
    /// Removes the same handlers Start added, so the callbacks stop reaching this menu once it is
    /// destroyed.
    /// </summary>
    private void OnDestroy()
    {
        if (Bootstrap.Instance != null)
        {
            Bootstrap.Instance.PlayfabManager.TitleDataReceivedCallack -= OnTitleDataReceived;
            Bootstrap.Instance.PlayfabManager.DisconnectDataReceivedCallback -= OnDisconnectDataReceived;
        }
    }

    /// <summary>
    /// Waits briefly, then starts Bootstrap's m_switchRTT animation and clears its m_migrating
    /// flag.
    /// </summary>
    private IEnumerator StartTransition()
    {
        yield return new WaitForSeconds(0.05f);
        if(Bootstrap.Instance != null)
        {
            Bootstrap.Instance.m_switchRTT.StartAnimating();
            Bootstrap.Instance.m_migrating = false;
        }
    }

    /// <summary>
    /// Brings the open blocking message in line with the latest title data. The CurrMsgStyle checks
    /// stop an already-showing message from being rebuilt. A deprecated version takes priority:
    /// while it holds, maintenance is not checked at all. The whole method is skipped while
    /// isWaitingForTutorial is set.
    /// </summary>
    private void OnTitleDataReceived()
    {
        if (Bootstrap.Instance != null)
        {
            if(!isWaitingForTutorial)
            {
                if(Bootstrap.Instance.PlayfabManager.IsVersionDeprecated)
                {
                    if(m_messageManager.CurrMsgStyle != "Version")
                    {
                        m_messageManager.DismissMessage(true);
                        m_messageManager.CreatePrefilledMessage(m_messageManager.m_updateRequired);
                    }
                }
                else
                {
                    // Once the version is current again, a leftover version message is dismissed
                    // before maintenance is checked.
                    if(m_messageManager.CurrMsgStyle == "Version")
                    {
                        m_messageManager.DismissMessage(false);
                    }

                    if(Bootstrap.Instance.PlayfabManager.IsMaintenanceActive)
                    {
                        if(m_messageManager.CurrMsgStyle != "Maintenance")
                        {
                            m_messageManager.DismissMessage(true);
                            if(Bootstrap.Instance.PlayfabManager.IsAdmin)
                            {
                                m_messageManager.CreateGenericMessage("Maintenance", "Error", "Maintenance", "OK", null, null);
                            }
                            else
                            {
                                m_messageManager.CreateGenericMessage("Maintenance", "Error", "Maintenance", string.Empty, null, null);
                            }
                        }
                    }
                    else
                    {
                        // When maintenance has ended, only a message with the maintenance style is
                        // dismissed. Other messages stay open.
                        if(m_messageManager.CurrMsgStyle == "Maintenance")
                        {
                            m_messageManager.DismissMessage(false);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fills the reward template's two button labels before showing it. For example, coins 50 and
    /// xp 120 give "+50" and "+120".
    /// </summary>
    private void OnDisconnectDataReceived(int xp, int coins)
    {
        m_messageManager.m_foundReward.SetButtonText(string.Format("+{0}", coins));
        m_messageManager.m_foundReward.SetButton2Text(string.Format("+{0}", xp));
        m_messageManager.CreateGenericMessage(m_messageManager.m_foundReward);
    }

    private void SetLandscape()
    {
        // Stays true only while this method runs, so only code it calls, such as the car well or
        // wall controllers, can see IsAspectChanging as true.
        m_isAspectChanging = true;
        m_backgroundLandscape.SetActive(true);
        m_backgroundPortrait.SetActive(false);
        m_carwellController.SetSize(true);

        m_wallController.isRotatationVertical = true;

        // Derives the vertical field of view that gives a fixed 45 degree horizontal view. At
        // aspect 16/9: tan(22.5°) = 0.414, divided by 1.778 is 0.233, atan gives 13.1°, and
        // doubled that is 26.2°.
        Camera.main.fieldOfView = 2 * Mathf.Rad2Deg * Mathf.Atan(Mathf.Tan(45f / 2f * Mathf.Deg2Rad) / Camera.main.aspect);

        // Above an aspect of 11/6 (about 1.83) the horizontal target widens to 51 degrees. At
        // aspect 2 this gives about 26.8° vertical.
        if (Camera.main.aspect > 11f / 6f)
        {
            Camera.main.fieldOfView = 2 * Mathf.Rad2Deg * Mathf.Atan(Mathf.Tan(51f / 2f * Mathf.Deg2Rad) / Camera.main.aspect);
        }

        // Hides the other orientation's objects first. Each landscape object is then placed at its
        // base position, not the showroom one; Update moves it on the next frame.
        foreach (MenuObjects objects in m_portraitObjects)
        {
            objects.m_object.SetActive(false);
        }

        foreach (MenuObjects objects in m_landscapeObjects)
        {
            objects.m_object.SetActive(true);
            objects.m_object.transform.position = objects.m_position;
            objects.m_object.transform.rotation = Quaternion.Euler(objects.m_rotation);
        }

        // Chooses which array Update animates and which one GetWallRotations reads.
        isLandscape = true;

        m_wallController.ResetRotations();

        m_isAspectChanging = false;
    }

    public void ConnectToFacebook()
    {
        // The loading swirl stays up until LinkReturned dismisses it. If the player is not logged
        // in, login runs first and FBReturned starts the link.
        m_messageManager.CreatePrefilledMessage(m_messageManager.m_loadingSwirlMessageTemplate);

        if(Bootstrap.Instance.FacebookManager.IsLoggedIn)
        {
            Bootstrap.Instance.PlayfabManager.LinkAccounts(LinkReturned);
        }
        else
        {
            Bootstrap.Instance.FacebookManager.Login(FBReturned);
        }
    }

    public void ForceLinkCurrentProfile()
    {
        // Like ForceSwitchCurrentProfile, this reports back through LinkReturned, which replaces
        // the loading swirl with the result.
        m_messageManager.CreatePrefilledMessage(m_messageManager.m_loadingSwirlMessageTemplate);

        Bootstrap.Instance.PlayfabManager.ForceLinkCurrentProfile(LinkReturned);
    }

    public void ShowConnectError()
    {
        m_messageManager.CreateGenericMessage("Photon", "Error", "Could not connect to Photon", "OK", null, null);
    }

    public void ForceSwitchCurrentProfile()
    {
        m_messageManager.CreatePrefilledMessage(m_messageManager.m_loadingSwirlMessageTemplate);

        Bootstrap.Instance.PlayfabManager.ForceSwitchCurrentProfile(LinkReturned);
    }

    /// <summary>
    /// If needLink is true, the link-accounts popup is shown instead of a result. Otherwise a
    /// success or error message follows. The loading swirl is dismissed first in every case.
    /// </summary>
    private void LinkReturned(bool needLink, bool success)
    {
        if (needLink)
        {
            m_messageManager.DismissMessage(false);
            m_messageManager.CreatePrefilledMessage(m_linkAccountsMessage);
        }
        else
        {
            m_messageManager.DismissMessage(false);
            if (success)
            {
                m_messageManager.CreateGenericMessage("Account", "Hooray!", "Your account has been successfully linked!", "OK", null, null);
            }
            else
            {
                m_messageManager.CreatePrefilledMessage(m_errorMessage);
            }
        }
    }

    private void FBReturned(bool success)
    {
        if (success)
        {
            Bootstrap.Instance.PlayfabManager.LinkAccounts(LinkReturned);
        }
        else
        {
            m_messageManager.CreatePrefilledMessage(m_errorMessage);
            m_messageManager.DismissMessage(false);
        }
    }

    public void SetName()
    {
        string nameEntry = m_nameEntry.text;

        // Accepted names are 3 to 13 characters long. "Bob" passes, while a 14-character name is
        // rejected before any request is made.
        if (nameEntry.Length < 3 || nameEntry.Length >= 14)
        {
            m_messageManager.CreateGenericMessage("Name", "Invalid Name", "Too Short", "Try Again", null, null);
            return;
        }
        // The swirl stays up until NameEntryComplete dismisses it.
        m_messageManager.CreatePrefilledMessage(m_messageManager.m_loadingSwirlMessageTemplate);

        Bootstrap.Instance.PlayfabManager.AttemptSetNickname(nameEntry, NameEntryComplete);
    }

    /// <summary>
    /// A name the server refuses is reported with the profanity message. An accepted name leaves
    /// the showroom.
    /// </summary>
    private void NameEntryComplete(string name, bool complete)
    {
        if (complete)
        {
            ExitShowroom();
            m_messageManager.DismissMessage(false);
        }
        else
        {
            m_messageManager.DismissMessage(false);
            m_messageManager.CreateGenericMessage("Name", "Invalid Name", "Profanity", "Try Again", null, null);
        }
    }

    private void SetPortrait()
    {
        m_isAspectChanging = true;

        m_backgroundLandscape.SetActive(false);
        m_backgroundPortrait.SetActive(true);

        m_carwellController.SetSize(false);
        m_wallController.isRotatationVertical = false;

        // Portrait uses a fixed vertical field of view: 45°, or 51° when the aspect is narrower
        // than 6/11 (about 0.545), mirroring the landscape threshold.
        Camera.main.fieldOfView = 45f;

        if (Camera.main.aspect < 6f / 11f)
        {
            Camera.main.fieldOfView = 51f;
        }

        foreach (MenuObjects objects in m_landscapeObjects)
        {
            objects.m_object.SetActive(false);
        }

        foreach (MenuObjects objects in m_portraitObjects)
        {
            objects.m_object.SetActive(true);
            objects.m_object.transform.position = objects.m_position;
            objects.m_object.transform.rotation = Quaternion.Euler(objects.m_rotation);
        }

        isLandscape = false;

        m_wallController.ResetRotations();

        m_isAspectChanging = false;
    }

    public bool IsAspectChanging
    {
        get
        {
            return m_isAspectChanging;
        }
    }

    /// <summary>
    /// The rate-me prompt is a small state machine. The check prompt sets AskedChecked, and the
    /// Happy, Back and Unhappy handlers move between states. NotAsked means no prompt is open, so
    /// every handler does nothing in that state.
    /// </summary>
    enum RateMeStatus { NotAsked, AskedChecked, AskedUnhappy, AskedHappy }
    private RateMeStatus m_rateMeStatus;

    /// <summary>
    /// At the check prompt, this opens the success prompt. From the success prompt it opens the
    /// store page, and from the fail prompt it builds a feedback e-mail. Both of those steps end
    /// the flow.
    /// </summary>
    public void RateMeHappy()
    {
        switch (m_rateMeStatus)
        {
            case RateMeStatus.NotAsked:
            break;

            case RateMeStatus.AskedChecked:
            m_rateMeStatus = RateMeStatus.AskedHappy;
            m_messageManager.CreateMessage(m_rateMeMessage, "Rate Us Title", "Rate Us Success", "Rate Us Success Yes", "Rate Us Success No", null);
            break;

            case RateMeStatus.AskedHappy:
            m_rateMeStatus = RateMeStatus.NotAsked;
            Bootstrap.Instance.OpenMarketPage();
            break;

            case RateMeStatus.AskedUnhappy:
            m_rateMeStatus = RateMeStatus.NotAsked;
            // EscapeURL writes spaces as "+", so each one is rewritten as %20 for the mailto link.
            // For example, the nickname "Red Car" becomes "Red%20Car:%20Feedback".
            string subject = WWW.EscapeURL( Bootstrap.Instance.PlayfabManager.Nickname.ToString()).Replace("+", "%20") + ":%20" + WWW.EscapeURL( "Feedback").Replace( "+", "%20");
            // %0A encodes line breaks. This puts the player ID, device model, OS and app name on
            // separate lines below two blank lines.
            string body = "%0A%0A" + "---PlayerInfo---" + "%0A" + "Player%20ID:%20" + WWW.EscapeURL(Bootstrap.Instance.PlayfabManager.PlayFabID.ToString()) + "%0A" + "Platform:%20" + WWW.EscapeURL(SystemInfo.deviceModel).Replace("+", "%20") + "%0A" + "OS:%20" + WWW.EscapeURL(SystemInfo.operatingSystem).Replace("+", "%20") + "%0A" + "AppID:%20" + "Crash%20Club";
            string uri = "mailto:support@feedback.example?subject=" + subject + "&body=" + body;
            Application.OpenURL(uri);
            break;
        }
    }

    /// <summary>
    /// From the success or fail prompt, this returns to the check prompt. In the other states it
    /// does nothing.
    /// </summary>
    public void RateMeBack()
    {
        switch (m_rateMeStatus)
        {
            case RateMeStatus.NotAsked:
            break;

            case RateMeStatus.AskedChecked:
            break;

            case RateMeStatus.AskedHappy:
            m_rateMeStatus = RateMeStatus.AskedChecked;
            m_messageManager.CreateMessage(m_rateMeMessage, "Rate Us Title", "Rate Us Check", "Rate Us Check Yes", "Rate Us Check No", null);
            break;

            case RateMeStatus.AskedUnhappy:
            m_rateMeStatus = RateMeStatus.AskedChecked;
            m_messageManager.CreateMessage(m_rateMeMessage, "Rate Us Title", "Rate Us Check", "Rate Us Check Yes", "Rate Us Check No", null);
            break;
        }
    }

    /// <summary>
    /// At the check prompt, this opens the fail prompt. In either second-stage prompt it ends the
    /// flow by returning to NotAsked.
    /// </summary>
    public void RateMeUnhappy()
    {
        switch (m_rateMeStatus)
        {
            case RateMeStatus.NotAsked:
            break;

            case RateMeStatus.AskedChecked:
            m_rateMeStatus = RateMeStatus.AskedUnhappy;
            m_messageManager.CreateMessage(m_rateMeMessage, "Rate Us Title", "Rate Us Fail", "Rate Us Fail Yes", "Rate Us Fail No", null);
            break;

            case RateMeStatus.AskedHappy:
            m_rateMeStatus = RateMeStatus.NotAsked;
            break;

            case RateMeStatus.AskedUnhappy:
            m_rateMeStatus = RateMeStatus.NotAsked;
            break;
        }
    }

    public bool IsTransitioning
    {
        get
        {
            return (showroomTransitionTimer > 0f);
        }
    }

    /// <summary>
    /// The "Rated" preference is written before the prompt appears. The prompt is therefore shown
    /// at most once while that preference is stored, whether or not the player answers.
    /// </summary>
    public void KickOffRateMe()
    {
        if (PlayerPrefs.GetInt("Rated", 0) != 0)
        {
            return;
        }

        PlayerPrefs.SetInt("Rated", 1);
        PlayerPrefs.Save();
        m_rateMeStatus = RateMeStatus.AskedChecked;
        m_messageManager.CreateMessage(m_rateMeMessage, "Rate Us Title", "Rate Us Check", "Rate Us Check Yes", "Rate Us Check No", null);
    }

    /// <summary>
    /// Limits the prompt and ad block in ExitShowroom to the first exit that has no pending
    /// level-up.
    /// </summary>
    private bool m_exitedShowroomYet = false;

    private void Update()
    {
        // This is an exact float comparison, so any change in aspect, however small, runs the
        // layout again.
        if (Camera.main.aspect != currentAspect)
        {
            if (Camera.main.aspect > 1f)
            {
                SetLandscape();
            }
            else if (Camera.main.aspect < 1f)
            {
                SetPortrait();
            }
            currentAspect = Camera.main.aspect;
        }

        // The timer counts down, so t runs from 0 to 1. For example, with a 0.5 s transition and
        // 0.2 s left, t is 0.6. At rest the timer is 0 and t is 1, so the objects stay pinned at
        // the curve's end value.
        float t = (m_showroomTransitionTime - showroomTransitionTimer) / m_showroomTransitionTime;

        if (isLandscape)
        {
            foreach (MenuObjects objects in m_landscapeObjects)
            {
                if (enteringShowroom)
                {
                    // LerpUnclamped lets curve values outside 0 to 1 carry an object past its base
                    // or showroom position.
                    objects.m_object.transform.position = Vector3.LerpUnclamped(objects.m_position, objects.m_position + objects.m_showroomOffset, m_enterShowRoomCurve.Evaluate(t));
                }
                else
                {
                    objects.m_object.transform.position = Vector3.LerpUnclamped(objects.m_position, objects.m_position + objects.m_showroomOffset, m_exitShowRoomCurve.Evaluate(t));
                }
            }
        }
        else
        {
            foreach (MenuObjects objects in m_portraitObjects)
            {
                if (enteringShowroom)
                {
                    objects.m_object.transform.position = Vector3.LerpUnclamped(objects.m_position, objects.m_position + objects.m_showroomOffset, m_enterShowRoomCurve.Evaluate(t));
                }
                else
                {
                    objects.m_object.transform.position = Vector3.LerpUnclamped(objects.m_position, objects.m_position + objects.m_showroomOffset, m_exitShowRoomCurve.Evaluate(t));
                }
            }
        }

        if (enteringShowroom)
        {
            m_showcase.m_object.transform.position = Vector3.LerpUnclamped(m_showcase.m_position, m_showcase.m_position + m_showcase.m_showroomOffset, m_enterShowRoomCurve.Evaluate(t));
        }
        else
        {
            m_showcase.m_object.transform.position = Vector3.LerpUnclamped(m_showcase.m_position, m_showcase.m_position + m_showcase.m_showroomOffset, m_exitShowRoomCurve.Evaluate(t));
        }

        showroomTransitionTimer -= Time.deltaTime;
        // Once the timer reaches zero, this block runs on every later frame. DisableMenus, or
        // hiding the car well, therefore repeats while the menu is idle.
        if (showroomTransitionTimer <= 0)
        {
            showroomTransitionTimer = 0f;
            if (!enteringShowroom)
            {
                m_showroomController.DisableMenus();
            }
            else
            {
                m_carwellController.gameObject.SetActive(false);
            }

            if (!enteringShowroom)
            {
                // A stored 0 shows the new-content message and the shop tags, then 1 is saved so
                // this happens only once.
                if (PlayerPrefs.GetInt("ShowUpdateContent", 0) == 0)
                {
                    m_messageManager.CreatePrefilledMessage(m_messageManager.m_newContent);
                    foreach (GameObject itemTag in m_newShopItemTags)
                    {
                        itemTag.SetActive(true);
                    }
                    PlayerPrefs.SetInt("ShowUpdateContent", 1);
                    PlayerPrefs.Save();
                }

                // Counts down only on frames spent settled outside the showroom.
                m_showNewsTimer -= Time.deltaTime;
                if(m_showNewsTimer < 0f)
                {
                    m_showNewsTimer = float.MaxValue;
                    UpdateNews();
                }
            }
        }
    }

    /// <summary>
    /// Goes straight into the showroom with no animation, because a timer of 0 gives t = 1 on the
    /// next frame, and opens the results screen.
    /// </summary>
    public void EnterEndGame()
    {
        enteringShowroom = true;
        showroomTransitionTimer = 0f;

        m_showroomController.GoToResultsScreen();
    }

    public void EnterEndOfTutorialBuyScreen()
    {
        enteringShowroom = true;
        showroomTransitionTimer = 0f;
        m_showroomController.GoToEndOfTutorial();
    }

    public void EnterShowroom()
    {
        // Starts the animated entry only when not already inside. Repeated calls do not restart
        // it.
        if (!enteringShowroom)
        {
            enteringShowroom = true;
            showroomTransitionTimer = m_showroomTransitionTime;
        }
    }

    /// <summary>
    /// Jumps into the showroom the same way as EnterEndGame but leaves the showroom screen
    /// unchanged.
    /// </summary>
    public void SkipToInShowroom()
    {
        enteringShowroom = true;
        showroomTransitionTimer = 0f;
    }

    public void ExitShowroom()
    {
        ExitShowroom(false);
    }
    /// <summary>
    /// Animates out only if currently in the showroom, but the level-up, prompt and data-refresh
    /// steps run on every call. A pending level-up takes priority and skips the first-exit prompts,
    /// leaving them for a later exit.
    /// </summary>
    public void ExitShowroom(bool suppressPlayerDataUpdate)
    {
        if (Bootstrap.Instance != null)
        {
            Bootstrap.Instance.DailyRewardManager.EnsureInitialDate();
        }

        if (enteringShowroom)
        {
            enteringShowroom = false;
            showroomTransitionTimer = m_showroomTransitionTime;
            m_wallController.ResetCurrentCanvas();
            m_carwellController.gameObject.SetActive(true);

            m_showroomController.MoveJazzy();

            m_contextualButton.Start();
        }

        print("exit showroom");

        if (Bootstrap.Instance.PlayfabManager.NeedLevelUp)
        {
            print("Creating level up message!");
            m_messageManager.CreatePrefilledMessage(m_messageManager.m_levelUp);
            Bootstrap.Instance.PlayfabManager.NeedLevelUp = false;
            m_showroomController.GoToBlankShowroom();
        }
        else
        {
            if (!m_exitedShowroomYet)
            {
                // A rate-me request takes priority over an interstitial ad. When it is set, the
                // events, notification and daily-gems popups are also skipped. KickOffRateMe may
                // still show nothing if the player was asked before.
                bool gaveRateMe = Bootstrap.Instance.PlayfabManager.ShowRateMeForUpgrade;
                if(gaveRateMe)
                {
                    KickOffRateMe();
                }
                else if (Bootstrap.Instance.AdManager.WantInterstitial(false))
                {
                    Bootstrap.Instance.AdManager.ShowInterstitial("AfterGame");
                }

                if (!gaveRateMe)
                {
                    m_eventsUI.CheckPopups(false);

                    // Asks for notification permission only once the player reaches level 5 and
                    // has never been asked.
                    if (Bootstrap.Instance.NotificationManager.AskedState == NotificationManager.NotificationAskedState.NotAsked && Bootstrap.Instance.PlayfabManager.XPLevel >= 5)
                    {
                        m_messageManager.CreatePrefilledMessage(m_notificationAskPopup);
                    }

                    if (Bootstrap.Instance.PlayfabManager.GetDailyGemsCollected(false) == Bootstrap.Instance.PlayfabManager.MaxDailyGems)
                    {
                        // The stored yyyyMMdd UTC date limits the daily-gems popup to once per UTC
                        // day, and it only appears when the daily cap has been reached.
                        if (!PlayerPrefs.HasKey("AskedDailyGems") || PlayerPrefs.GetString("AskedDailyGems") != DateTime.UtcNow.ToString("yyyyMMdd"))
                        {
                            PlayerPrefs.SetString("AskedDailyGems", DateTime.UtcNow.ToString("yyyyMMdd"));
                            m_messageManager.CreatePrefilledMessage(m_dailyGemsPopup);
                        }
                    }
                }

                Bootstrap.Instance.AdManager.ResetAdPlayedSinceLastGame();
            }

            // From here on, later exits in this scene skip the prompt block.
            m_exitedShowroomYet = true;

            if (!suppressPlayerDataUpdate)
            {
                Bootstrap.Instance.PlayfabManager.RequestUserData(null);
            }
        }

        // Replays the title-data check that was held back while the tutorial screen was up.
        if(isWaitingForTutorial)
        {
            isWaitingForTutorial = false;
            OnTitleDataReceived();
        }

        Bootstrap.Instance.MasterPlaylist.Play("MainMenu", true, true);
    }

    /// <summary>
    /// Only the first entry of the current orientation's array is read, so that array must not be
    /// empty.
    /// </summary>
    public Vector3 GetWallRotations()
    {
        if (isLandscape)
        {
            return m_landscapeObjects[0].m_rotation;
        }

        return m_portraitObjects[0].m_rotation;
    }

    /// <summary>
    /// Shows only the first unread item. Nothing happens if the list is empty.
    /// </summary>
    public void UpdateNews()
    {
        if (Bootstrap.Instance != null
            && Bootstrap.Instance.PlayfabManager != null
            && Bootstrap.Instance.PlayfabManager.m_unreadNews.Count > 0)
        {
            StartCoroutine(ShowNews(Bootstrap.Instance.PlayfabManager.m_unreadNews[0]));
        }
    }

    /// <summary>
    /// Downloads the image before showing the message if the item has an image URL. Without one,
    /// the message gets a null texture.
    /// </summary>
    IEnumerator ShowNews(PlayfabManager.NewsItem news)
    {
        Texture t = null;
        if (news.m_image != string.Empty && news.m_image != null)
        {
            WWW www = new WWW(news.m_image);
            Debug.Log("Downloading " + news.m_image);
            yield return www;
            t = www.texture;
            Debug.Log("Got image");
        }
        m_messageManager.CreateMessage(m_messageManager.m_news, news.m_title, news.m_text, "OK", null, t);
    }

    /// <summary>
    /// Leaves the work of marking news as read to PlayfabManager, and does nothing if Bootstrap or
    /// its manager is missing.
    /// </summary>
    public void ReadNews()
    {
        if(Bootstrap.Instance != null && Bootstrap.Instance.PlayfabManager != null)
        {
            Bootstrap.Instance.PlayfabManager.ReadNews();
        }
    }
}

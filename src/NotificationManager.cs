/*
 * Manages the player's opt-in for push and local notifications and schedules the local ones. The
 * opt-in answer is kept in PlayerPrefs and restored in OnEnable, and a yes starts PlayFab push
 * registration, where the plugin's ready callback requests a token and the token callback
 * registers the device with PlayFab. SetEventNotification and SetDailyPrizeNotification record
 * per-topic preferences and then call UpdateNotifications, which reschedules the event, daily gift
 * and gem reset notices only while the answer is AskedWant.
 */
using PlayFab;
using PlayFab.ClientModels;
using System;
using System.Globalization;
using UnityEngine;

public class NotificationManager : MonoBehaviour
{
    public enum NotificationAskedState
    {
        NotAsked,
        AskedWant,
        AskedDoesntWant
    }

    private NotificationAskedState m_notificationAskedState;

    private bool m_registered;

    public void SetEventNotification()
    {
        var currentEvent = Bootstrap.Instance.TimedEventsManager.CurrentEvent;
        if (currentEvent != null)
        {
            // The key uses the event's start date in invariant culture, so UpdateNotifications
            // rebuilds the same key for the same event.
            PlayerPrefs.SetInt("NOTIFY_" + currentEvent.m_startDate.ToString(CultureInfo.InvariantCulture), 1);
        }

        AskedState = NotificationAskedState.AskedWant;
        RegisterForNotifications();

        UpdateNotifications();
    }

    public void RegisterForNotifications()
    {
        // The flag keeps the callbacks from being subscribed twice; the AskedState setter clears
        // it on opt-out.
        if (m_registered)
        {
            return;
        }

        // Handlers are attached before Init so the plugin's ready and registration callbacks
        // already have listeners.
        PlayFabGoogleCloudMessaging._RegistrationReadyCallback += this.OnGCMReady;
        PlayFabGoogleCloudMessaging._RegistrationCallback += this.OnGCMRegistration;

        PlayFabAndroidPlugin.Init("YOUR_GCM_SENDER_ID");
        m_registered = true;
    }

    private void OnGCMReady(bool status)
    {
        if (status == false)
        {
            Debug.Log("Status is false!");
            return;
        }

        // Only a successful ready status requests a token, which later arrives in
        // OnGCMRegistration.
        PlayFabGoogleCloudMessaging.GetToken();
    }

    private void OnGCMRegistration(string token, string error)
    {
        if (!string.IsNullOrEmpty(token))
        {
            Debug.Log("GCM Init Success");
            
            // The token is sent to PlayFab without a confirmation push; errors go to
            // OnPlayFabError.
            var request = new AndroidDevicePushNotificationRegistrationRequest();
            request.DeviceToken = token; // The token we acquired from GCM
            request.SendPushNotificationConfirmation = false;
            request.ConfirmationMessage = "Thanks for playing!";
            PlayFabClientAPI.AndroidDevicePushNotificationRegistration(request,
            (AndroidDevicePushNotificationRegistrationResult result) =>
            {
                Debug.Log("Success!");
            }, OnPlayFabError);
        }
        else
        {
            Debug.Log("Push Token was null or empty: ");
        }

    }

    private void OnPlayFabError(PlayFabError error)
    {
        Debug.Log("An error happened!");
    }

    public void TryRegisterNotifications()
    {
        if (this.AskedState == NotificationAskedState.AskedWant)
        {
            RegisterForNotifications();
        }
    }

    void OnEnable()
    {
        if (PlayerPrefs.HasKey("NotificationAskedState"))
        {
            // Stored 0 and 1 map to the two answers, and 1 also registers at start; any other
            // stored value leaves the field at its default, NotAsked.
            switch (PlayerPrefs.GetInt("NotificationAskedState"))
            {
                case 0:
                    m_notificationAskedState = NotificationAskedState.AskedDoesntWant;
                    break;
                case 1:
                    m_notificationAskedState = NotificationAskedState.AskedWant;
                    RegisterForNotifications();
                    break;
            }
        }
        else
        {
            m_notificationAskedState = NotificationAskedState.NotAsked;
        }
    }

    /// <summary>
    /// Notification prompt state - whether the player was asked and what they answered.
    /// </summary>
    public NotificationAskedState AskedState
    {
        get
        {
            return m_notificationAskedState;
        }
        set
        {
            // Only a change from yes to no sends the replacement registration and clears
            // m_registered, so a later yes registers again.
            if (m_notificationAskedState == NotificationAskedState.AskedWant && value == NotificationAskedState.AskedDoesntWant)
            {
                //Reregister with blank push notification token to unregister from push notifications
                var request = new AndroidDevicePushNotificationRegistrationRequest();
                request.DeviceToken = "0000000000000";
                request.SendPushNotificationConfirmation = false;
                request.ConfirmationMessage = "Thanks for playing!";
                PlayFabClientAPI.AndroidDevicePushNotificationRegistration(request,
                (AndroidDevicePushNotificationRegistrationResult result) =>
                {
                    Debug.Log("Success!");
                }, OnPlayFabError);

                m_registered = false;
            }

            m_notificationAskedState = value;
            // NotAsked is never written, so setting it leaves the earlier stored answer in
            // PlayerPrefs for the next OnEnable.
            switch(value)
            {
                case NotificationAskedState.AskedDoesntWant:
                    PlayerPrefs.SetInt("NotificationAskedState", 0);
                    break;
                case NotificationAskedState.AskedWant:
                    PlayerPrefs.SetInt("NotificationAskedState", 1);
                    break;
            }
        }
    }

    /// <summary>
    /// whether the player has been asked about daily prize notifications
    /// </summary>
    public bool HasAskedDailyPrizeNotification {
        get
        {
            // True once either answer has been saved by SetDailyPrizeNotification.
            return PlayerPrefs.HasKey("DAILY_NOTIFICATION");
        }
    }

    public void SetDailyPrizeNotification(bool wantNotifications)
    {
        // The flag stores the answer as 1 or 0, and only a yes forces the overall opt-in.
        PlayerPrefs.SetInt("DAILY_NOTIFICATION", wantNotifications ? 1 : 0);

        if (wantNotifications)
        {
            AskedState = NotificationAskedState.AskedWant;
            RegisterForNotifications();
        }
        UpdateNotifications();
    }

    /// <summary>
    /// clears and sets up all notifications
    /// </summary>
    public void UpdateNotifications()
    {
        // Clearing first keeps repeated calls from stacking duplicates; the IDs 0, 1, 2 and 3
        // separate the event, gift, gem and tournament-end notifications.
        ClearNotifications();

        // Without a yes nothing is rescheduled, so everything just cleared stays cleared.
        if (AskedState != NotificationAskedState.AskedWant)
        {
            return;
        }

        var currentEvent = Bootstrap.Instance.TimedEventsManager.CurrentEvent;
        if (currentEvent != null)
        {
            //Check notification preference
            if (PlayerPrefs.HasKey("NOTIFY_" + currentEvent.m_startDate.ToString(CultureInfo.InvariantCulture)))
            {
                var locString = currentEvent.IsTournament ? "Tournament Notification" : "Generic Notification";
                var startDate = currentEvent.m_startDate;
                SetNotificationAtTime(0, startDate, locString);
                if (currentEvent.IsTournament)
                {
                    // Tournaments also get an end notice under its own ID, 3.
                    SetNotificationAtTime(3, currentEvent.m_endDate, "EventComplete");
                }
            }
        }

        // A stored 0 keeps the answer without scheduling the gift notice.
        if (PlayerPrefs.HasKey("DAILY_NOTIFICATION") && PlayerPrefs.GetInt("DAILY_NOTIFICATION") == 1)
        {
            SetNotificationAtTime(1, Bootstrap.Instance.DailyRewardManager.NextRewardTime, "Gift Notification");
        }

        if(PlayerPrefs.HasKey("DailyGemsNotify"))
        {
            var previous = int.Parse(PlayerPrefs.GetString("DailyGemsNotify"));

            // yyyyMMdd dates compare correctly as eight-digit integers, since a later day always
            // gives a larger number; only a stored day after today is scheduled.
            var now = int.Parse(DateTime.UtcNow.ToString("yyyyMMdd"));

            if(previous > now)
            {
                // The stored day parses as midnight UTC on that date.
                var date = DateTime.ParseExact(PlayerPrefs.GetString("DailyGemsNotify"), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal).ToUniversalTime();

                SetNotificationAtTime(2, date, "Gems Reset Notifications");
            }
        }
    }

    void ClearNotifications()
    {
    }

    /// <summary>
    /// sets a time notifications
    /// </summary>
    /// <param name="ID"></param>
    /// <param name="startTime"></param>
    /// <param name="locString"></param>
    private void SetNotificationAtTime(int ID, DateTime startTime, string locString)
    {
        // The delay is the seconds from now until startTime, truncated by the cast to long; both
        // title and body pass through the localisation lookup.
        AndroidLocalNotification.SendNotification(ID, (long)((startTime - DateTime.UtcNow).TotalSeconds), I2.Loc.ScriptLocalization.Get("Welcome to Crash Club"), I2.Loc.ScriptLocalization.Get(locString), new Color32(0xf5, 0xaa, 0x00, 255), true, true, true, string.Empty, AndroidLocalNotification.NotificationExecuteMode.Inexact);
    }
}

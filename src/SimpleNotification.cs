/*
 * Schedules and cancels local reminders for recharged lives and the daily bonus through
 * UTNotifications, gated by a user setting. Awake loads that setting from ObscuredPrefs, and Init
 * sets up the notification manager and hooks the registration callback. SetNotificationBool
 * persists changes, and turning it off cancels everything already scheduled.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;


internal class SimpleNotification : Singleton<SimpleNotification>
{
    const string TAG = "SimpleNotification";

    /// <summary>
    /// Prefs key holding the on/off setting. A missing key reads as true, so notifications start
    /// enabled.
    /// </summary>
    const string keySettingNoti = "keySettingNoti";

    const string strTitle = "Jelly Jelly Crush - In the sky";
    const string strHeartsMessage = "Your lives are now recharged. Play!";
    const string strDailyMessage = "Yahoo! You have a DAILYBONUS ready to Spin. Go!";

    /// <summary>
    /// Fixed ids let a new schedule replace the pending one of the same kind.
    /// </summary>
    public const int id_life_noti = 1;
    public const int id_daily_noti = 2;

    #region custom
    //설정에서 셋팅 가능하게 만든것.
    bool isNotification = true;

    public bool IsNotification
    {
        get
        {
            return isNotification;
        }
        set
        {
            isNotification = value;
        }
    }

    void Awake()
    {
        // Read if the user has permitted sending notifications
        // in a prior run of the game
        isNotification = ObscuredPrefs.GetBool(keySettingNoti, true);
    }

    public void Init()
    {
        UTNotifications.Manager.Instance.Initialize(true, 0, false);
        UTNotifications.Manager.Instance.OnSendRegistrationId += SendRegistrationId;
    }

    public void SetNotificationBool(bool bSet)
    {
        isNotification = bSet;
        ObscuredPrefs.SetBool(keySettingNoti, isNotification);
        // Turning off also cancels reminders already scheduled. Turning on schedules nothing until
        // the next Send call.
        if (!bSet)
        {
            UTNotifications.Manager.Instance.CancelAllNotifications();
        }
    }

    /// <summary>
    /// Only logs when the token is null or empty, and a valid token is not used here.
    /// </summary>
    protected void SendRegistrationId(string providerName, string token)
    {
        if (string.IsNullOrEmpty(token))
        {
            SelvezaLogger.Log("Failed to get the registration id");
        }
    }

    public void SendLifeNotification(int delay)
    {
        if (!isNotification)
        {
            return;
        }

        // Cancelling first leaves at most one pending lives reminder. The delay is passed straight
        // to ScheduleNotification.
        CancelLifeNotification(id_life_noti);
        UTNotifications.Manager.Instance.ScheduleNotification(delay, strTitle, strHeartsMessage, id_life_noti, null, "icon_res");
    }

    public void CancelLifeNotification(int id)
    {
        UTNotifications.Manager.Instance.CancelNotification(id);
    }

    public void SendDailyNotification(int delay)
    {
        if ( !isNotification )
        {
            return;
        }

        // CancelLifeNotification cancels whatever id it is given, so this clears the pending daily
        // reminder before a new one is scheduled.
        CancelLifeNotification(id_daily_noti);
        UTNotifications.Manager.Instance.ScheduleNotification(delay, strTitle, strDailyMessage, id_daily_noti, null, "icon_res");
    }
    #endregion 
}

// Stand-in for UTNotifications' Manager (UTNotifications): a device stand-in keeping scheduled notifications by id, printing schedule and cancel.
using System;
using System.Collections.Generic;
using UnityStandIn;

namespace UTNotifications
{
    public class ScheduledNotification
    {
        public int Id;
        public int TriggerInSeconds;
        public string Title;
        public string Text;
        public IDictionary<string, string> UserData;
        public string Profile;
        /// <summary>Wall-clock time the notification was scheduled for.</summary>
        public DateTime FireTimeUtc;
    }

    public class Manager
    {
        public delegate void OnSendRegistrationIdHandler(string providerName, string id);

        static Manager instance;
        public static Manager Instance { get { return instance ?? (instance = new Manager()); } }

        static Manager() { Hooks.OnReset += () => instance = null; }

        public event OnSendRegistrationIdHandler OnSendRegistrationId;

        /// <summary>Scheduled notifications by id, for tests.</summary>
        public readonly Dictionary<int, ScheduledNotification> Scheduled = new Dictionary<int, ScheduledNotification>();
        public bool Initialized { get; private set; }
        public bool WillHandleReceivedNotifications { get; private set; }
        public string RegistrationId { get; private set; }

        /// <summary>Starts the device's notification service; the device reports its registration id on the next frame.</summary>
        public bool Initialize(bool willHandleReceivedNotifications, int startId = 0, bool incrementalId = false)
        {
            WillHandleReceivedNotifications = willHandleReceivedNotifications;
            if (!Initialized)
            {
                Initialized = true;
                RegistrationId = "device-" + Guid.NewGuid().ToString("N");
                Manager self = this;
                Hooks.NextFrame(() => { if (instance == self) OnSendRegistrationId?.Invoke("Local", RegistrationId); });
            }
            return true;
        }

        public void ScheduleNotification(int triggerInSeconds, string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null)
        {
            Scheduled[id] = new ScheduledNotification
            {
                Id = id, TriggerInSeconds = triggerInSeconds, Title = title, Text = text, UserData = userData,
                Profile = notificationProfile, FireTimeUtc = DateTime.UtcNow.AddSeconds(triggerInSeconds)
            };
            UnityEngine.Debug.Log("schedule notification " + id + " in " + triggerInSeconds + "s: " + title + " / " + text);
        }

        public void CancelNotification(int id)
        {
            if (Scheduled.Remove(id)) UnityEngine.Debug.Log("cancel notification " + id);
        }

        public void CancelAllNotifications()
        {
            Scheduled.Clear();
            UnityEngine.Debug.Log("cancel all notifications");
        }
    }
}

// Stand-in for UTNotifications' Manager (UTNotifications): a device stand-in keeping scheduled notifications by id, printing schedule and cancel.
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
    }

    public class Manager
    {
        public delegate void OnSendRegistrationIdHandler(string providerName, string id);

        static Manager instance;
        public static Manager Instance { get { return instance ?? (instance = new Manager()); } }

        static Manager() { Hooks.OnReset += () => instance = null; }

        // Local notifications only: no push registration id is ever sent.
        public event OnSendRegistrationIdHandler OnSendRegistrationId;

        /// <summary>Scheduled notifications by id, for tests.</summary>
        public readonly Dictionary<int, ScheduledNotification> Scheduled = new Dictionary<int, ScheduledNotification>();
        public bool Initialized { get; private set; }

        public bool Initialize(bool willHandleReceivedNotifications, int startId = 0, bool incrementalId = false)
        {
            Initialized = true;
            return true;
        }

        /// <summary>
        /// userData and notificationProfile are ignored, and nothing is ever shown; the entry stays
        /// in Scheduled until cancelled. UTNotifications, unlike this, delivers the notification
        /// after triggerInSeconds.
        /// </summary>
        public void ScheduleNotification(int triggerInSeconds, string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null)
        {
            Scheduled[id] = new ScheduledNotification { Id = id, TriggerInSeconds = triggerInSeconds, Title = title, Text = text };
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

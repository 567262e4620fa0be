// Stand-in for UTNotifications (Manager, ReceivedNotification): no device here, so no push registration id arrives
// and nothing is shown; what is scheduled and cancelled is kept so that it can be read back.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UTNotifications {
	public class ReceivedNotification { }

	public class Manager {
		public static Manager Instance { get; } = new Manager();

		public event Action<string, string> OnSendRegistrationId;
		public event Action<IList<ReceivedNotification>> OnNotificationsReceived;
		public bool notificationsEnabled;
		// Scheduled notifications by id, and the ids cancelled, in order.
		public readonly Dictionary<int, (int triggerInSeconds, string title, string text)> scheduled = new Dictionary<int, (int, string, string)>();
		public readonly List<int> cancelled = new List<int>();

		public void Initialize(bool willHandleReceivedNotifications, int startId, bool incrementalId) { Debug.Log("UTNotifications initialized"); }

		public void SetNotificationsEnabled(bool enabled) { notificationsEnabled = enabled; }

		public void ScheduleNotification(int triggerInSeconds, string title, string text, int id, IDictionary<string, string> userData, string notificationProfile) {
			scheduled[id] = (triggerInSeconds, title, text);
		}

		public void CancelNotification(int id) {
			scheduled.Remove(id);
			cancelled.Add(id);
		}

		public void CancelAllNotifications() {
			cancelled.AddRange(scheduled.Keys);
			scheduled.Clear();
		}
	}
}

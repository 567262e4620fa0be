/*
 * Static wrappers over the UTNotifications manager, each logging first. CreateLocalNotification
 * schedules a notification timer seconds ahead under the given id with Values.notificationProfile.
 * The cancel methods remove one notification by id, or all of them.
 */
using UnityEngine;
using System;


public class LocalNotificationUtil{

	public LocalNotificationUtil(){
		}

    public static void SetUpLocalNotification(DateTime fireDate, string message)
    {
    }

    public static void CreateLocalNotification(int timer, string title, string message, int id)
    {
        Debug.Log("CREATING LOCAL NOTIFICATION AFTER " + timer + " seconds");
        UTNotifications.Manager.Instance.ScheduleNotification (timer, title, message, id, null, Values.notificationProfile);
    }

	public static void CancelLocalNotification(int id){
			Debug.Log("CANCELLING LOCAL NOTIFICATION");
			UTNotifications.Manager.Instance.CancelNotification (id);
	}

    public static void CancelAllLocalNotifications()
    {

			Debug.Log("CANCELLING ALL LOCAL NOTIFICATIONS");
			UTNotifications.Manager.Instance.CancelAllNotifications();
    }
}

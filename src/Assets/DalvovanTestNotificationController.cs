/*
 * Button handler that logs a marker, then schedules an iOS local notification with two answer
 * buttons and a delay of 5.
 */
using UnityEngine;

public class DalvovanTestNotificationController : MonoBehaviour {

	public void DalvovanSchedule(string message){
		Debug.Log("PIDRILA");
		IOSDalvovanNotificationSender.instance.ScheduleLocalNotification("YOU CHOSE " + message, 5,  "dalvovanId0", "Continue", "dalvovanId1", "Fuck you");
	}
}

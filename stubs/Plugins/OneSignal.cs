// Stand-in for the OneSignal push notification plug-in: Init keeps and logs the app id it is given.
using System.Collections.Generic;
using UnityEngine;

public class OneSignal
{
	public delegate void NotificationReceived(string message, Dictionary<string, object> additionalData, bool isActive);

	public static string appId;

	public static void Init(string appId, string googleProjectNumber, NotificationReceived notificationDelegate)
	{
		OneSignal.appId = appId;
		Debug.Log("OneSignal initialized with app id " + appId);
	}
}

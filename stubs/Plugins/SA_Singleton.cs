// Stand-in for Stan's Assets' SA_Singleton<T> and Ultimate Mobile's UM_NotificationController:
// one object made on first use and kept across scene loads, and the device's local notifications,
// kept and printed with their delay.
using System.Collections.Generic;
using UnityEngine;

public abstract class SA_Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	static T instance;

	public static T Instance
	{
		get
		{
			if (!instance)
			{
				instance = new GameObject(typeof(T).Name).AddComponent<T>();
				DontDestroyOnLoad(instance.gameObject);
			}
			return instance;
		}
	}
}

public class UM_NotificationController : SA_Singleton<UM_NotificationController>
{
	public List<string> notifications = new List<string>();

	public void ScheduleLocalNotification(string title, string message, int seconds)
	{
		notifications.Add(seconds + " s: " + title + ": " + message);
		Debug.Log("Local notification in " + notifications[notifications.Count - 1]);
	}

	public void CancelAllLocalNotifications()
	{
		notifications.Clear();
	}
}

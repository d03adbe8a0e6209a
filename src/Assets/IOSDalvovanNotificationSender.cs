/*
 * Routes local-notification requests from C# to native iOS functions linked into the player
 * binary. Scripts reach a single instance through the lazily created `instance` property. Each
 * public method checks the runtime platform first. On any platform other than iPhone it only logs
 * a line and returns, so the extern functions are never invoked in the editor or on other targets.
 */
using UnityEngine;
using System.Runtime.InteropServices;


public class IOSDalvovanNotificationSender : MonoBehaviour {

	private static IOSDalvovanNotificationSender _instance = null;

	public static IOSDalvovanNotificationSender instance {
		get {
			// The first access creates a new GameObject to host the component, so no instance
			// needs to be placed in a scene.
			if(_instance == null)
			{
				_instance = new GameObject().AddComponent<IOSDalvovanNotificationSender>();
				_instance.name = "#IOSNotificationSender";
				// This keeps the host object alive across scene loads, so the cached `_instance`
				// stays valid after `Application.LoadLevel`.
				DontDestroyOnLoad(_instance);
			}
			return _instance;
		}
	}

	public void ScheduleLocalNotification(string message, int delay){
		if(Application.platform != RuntimePlatform.IPhonePlayer){
			Debug.Log("DUMMY SCHEDULING NOTIFICATION IOS");
			return;
		}
		_ScheduleTextQuestNotification(message, delay);
	}

	public void ScheduleLocalNotification(string message, int delay, string firstButtonId, string firstButtonText, string secondButtonId, string secondButtonText){
		if(Application.platform != RuntimePlatform.IPhonePlayer){
			Debug.Log("DUMMY SCHEDULING NOTIFICATION WITH ANSWERS IOS");
			return;
		}
		_ScheduleTextQuestAnswerNotification(message, delay, firstButtonId, firstButtonText, secondButtonId, secondButtonText);
	}

	public void ClearLocalNotifications(){
		if(Application.platform != RuntimePlatform.IPhonePlayer){
			Debug.Log("DUMMY CLEARING ALL NOTIFICATIONS");
			return;
		}
		_СlearAllTextQuestNotifications();
	}

	/// <summary>
	/// `__Internal` binds to symbols statically linked into the iOS build, which is why every call
	/// is guarded by the platform check.
	/// </summary>
	[DllImport ("__Internal")]
	private static extern void _СlearAllTextQuestNotifications();

	[DllImport ("__Internal")]
	private static extern void _ScheduleTextQuestNotification(string message, int delay);
	
	[DllImport ("__Internal")]
	private static extern void _ScheduleTextQuestAnswerNotification(string message, int delay, string firstButtonId, string firstButtonText, string secondButtonId, string secondButtonText);
	
}

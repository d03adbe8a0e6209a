/*
 * Startup script that initializes push notifications, then immediately loads the main scene.
 */
using UnityEngine;

public class Initializer : MonoBehaviour {


	void Start () {
		Initialize();
		Application.LoadLevel("updatedMain");
	}

	void Initialize(){
		OneSignal.Init("YOUR_ONESIGNAL_APP_ID", "YOUR_GOOGLE_PROJECT_NUMBER", null);
	}
}

/*
 * Menu handlers: StartNew loads, resets and saves the settings before opening updatedMain;
 * Continue opens updatedMain directly.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class TempController : MonoBehaviour {

	public void StartNew() {
		GlobalStat.LoadSettings ();
		GlobalStat.ResetAll ();
		GlobalStat.SaveSettings ();
		Application.LoadLevel ("updatedMain");
	}

	public void Continue() {
		Application.LoadLevel ("updatedMain");
	}

}

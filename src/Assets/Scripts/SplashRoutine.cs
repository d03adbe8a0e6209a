/*
 * Hides the heart monitor while the splash shows; once GlobalStat.initialized turns true, it waits
 * one frame, then re-enables the monitor and deactivates the splash object, running only once.
 */
using UnityEngine;
using System.Collections;

public class SplashRoutine : MonoBehaviour
{
	bool started = false;
	HeartMonitorEffect heartMonitorEffect;

	void Start ()
	{
		heartMonitorEffect = FindObjectOfType<HeartMonitorEffect>();
		
		if (heartMonitorEffect != null) {
			heartMonitorEffect.gameObject.SetActive(false);
		}
	}

	void Update ()
	{
		if (GlobalStat.initialized == true && started == false) {
			started = true;
			StartCoroutine(HideSplashRoutine());
		}
	}

	IEnumerator HideSplashRoutine ()
	{
		yield return null;

		if (heartMonitorEffect != null) {
			heartMonitorEffect.gameObject.SetActive(true);
		}
		gameObject.SetActive(false);
	}
}

/*
 * Scales the object up to 1.2 and back along half a sine over 0.15 seconds, once every period; at
 * 60 bpm the period is 1 second, and between beats or at pulse 0 the scale stays 1.
 */
using UnityEngine;

public class HeartMonitorEffect : MonoBehaviour {

	const float beatScale = 1.2f;
	const float beatTime = 0.15f;

	float period = 0f;
	float lastBeat = 0f;

	//beats per minute; no beat at 0
	public void SetFrequency(float pulse){
		period = pulse > 0f ? 60f / pulse : 0f;
	}

	void Update(){
		if(period <= 0f){
			transform.localScale = Vector3.one;
			return;
		}
		if(Time.time - lastBeat >= period)
			lastBeat = Time.time;
		float ratio = (Time.time - lastBeat) / beatTime;
		float bump = ratio < 1f ? Mathf.Sin(ratio * Mathf.PI) : 0f;
		transform.localScale = Vector3.one * (1f + (beatScale - 1f) * bump);
	}
}

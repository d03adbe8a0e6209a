/*
 * Small helpers: wall-clock time in seconds since 1970 UTC, easing curves that turn a 0 to 1
 * progress into an animation ratio, and hex color parsing.
 */
using UnityEngine;
using System;

public static class Utils {

	static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	public static double GetTime(){
		return (DateTime.UtcNow - epoch).TotalSeconds;
	}

	public static double StringToTime(string time){
		double result;
		// A null or unparsable string gives 0.
		return double.TryParse(time, out result) ? result : 0.0;
	}

	//fast start, slow end
	public static float DynamicRatio(float ratio){
		return Mathf.Sin(Mathf.Clamp01(ratio) * Mathf.PI * 0.5f);
	}

	public static float EaseInCubic(float ratio){
		return ratio * ratio * ratio;
	}

	//elastic ease-out: overshoots and settles at 1
	public static float EaseElastic(float ratio){
		if(ratio <= 0f || ratio >= 1f)
			return Mathf.Clamp01(ratio);
		// E.g. ratio 0.1 gives 0.5 times sin(0.25 times 2π/3), that is 0.5 times 0.5, plus 1, so
		// 1.25, above 1.
		return Mathf.Pow(2f, -10f * ratio) * Mathf.Sin((ratio * 10f - 0.75f) * (2f * Mathf.PI / 3f)) + 1f;
	}

	//rises past 1 by overshoot at the middle, ends at 1
	public static float PingPongRatio(float ratio, float overshoot){
		// With overshoot 0.2: ratio 0.25 gives 0.6, 0.5 gives 1.2, 0.75 gives 1.1 and 1 gives 1.
		if(ratio < 0.5f)
			return ratio * 2f * (1f + overshoot);
		return 1f + overshoot * (1f - ratio) * 2f;
	}

	public static Vector3 Vector3BoundlessLerp(Vector3 from, Vector3 to, float ratio){
		// Unlike Vector3.Lerp the ratio is not clamped, so 1.2 lands past to and curves that
		// overshoot can be followed.
		return from + (to - from) * ratio;
	}

	public static Color HexToColor(string hex){
		// E.g. FF8000 gives red 1, green about 0.5, blue 0; alpha is always 1.
		int rgb = Convert.ToInt32(hex, 16);
		return new Color(((rgb >> 16) & 255) / 255f, ((rgb >> 8) & 255) / 255f, (rgb & 255) / 255f, 1f);
	}
}

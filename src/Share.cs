using System.Collections;
using UnityEngine;

/// <summary>
/// Sits on the main camera; Screenshot captures the screen after a delay, kept for sharing when
/// share is true. Nothing is rendered here, so a capture only records that it was taken, and a
/// share is written to the log.
/// </summary>
public class Share : MonoBehaviour {

	public int screenshotsTaken;

	public void Screenshot(bool share, float delay) {
		StartCoroutine(capture(share, delay));
	}

	IEnumerator capture(bool share, float delay) {
		yield return new WaitForSeconds(delay);
		screenshotsTaken++;
		if (share) Debug.Log("share: screenshot " + screenshotsTaken + " (no renderer, nothing saved)");
	}
}

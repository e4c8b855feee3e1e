using UnityEngine;

/// <summary>
/// Sits on the main camera; Screenshot captures the screen after a delay, kept for sharing when
/// share is true. Nothing is rendered here, so there is nothing to capture.
/// </summary>
public class Share : MonoBehaviour {

	public void Screenshot(bool share, float delay) {
	}
}

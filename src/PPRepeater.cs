using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sits on an empty seat's picture and cycles PPLoader's avatars on its Image while repeating,
/// as if looking for a player; a seat starts empty, so repeating starts on.
/// Inspector: none (uses the Image on its own object).
/// </summary>
public class PPRepeater : MonoBehaviour {

	const float interval = 0.25f;

	bool repeating = true;
	float elapsed;
	int current;
	Image image;

	public void enableRepeating() {
		repeating = true;
		elapsed = 0f;
	}

	public void disableRepeating() {
		repeating = false;
	}

	void Update() {
		if (!repeating || PPLoader.loader == null) return;
		Sprite[] avatars = PPLoader.loader.avatarImages;
		if (avatars.Length == 0) return;
		if (image == null) image = GetComponent<Image>();

		elapsed += Time.deltaTime;
		if (image.sprite != null && elapsed < interval) return;
		elapsed = 0f;
		current = (current + 1) % avatars.Length;
		image.sprite = avatars[current];
	}
}

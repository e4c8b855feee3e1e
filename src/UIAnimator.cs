/*
 * Plays entry and exit animations for a panel's UI elements through AnimationController and
 * reports when the exit is done. Each element's original scale, colour or world position is
 * recorded once, before the first animation. Every later run animates between that value and a
 * zero-scale, transparent or off-screen one. open plays forward; close plays in reverse and sets
 * closing, so completed counts finished animations and deactivates, notifies and optionally
 * destroys the panel once all of them have reported.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public interface AnimationCompletion {

	void completed ();
}

public class UIAnimator : MonoBehaviour, AnimationCompletion {

	public UIAnimation[] animations;

	public bool animationOnStart;
	public bool destroyOnClose;

	public float duration = 1f;

	float canvasScale = .1f;
	Vector2 screenSizeScaled = Vector2.one;

	public Task willOpenCallback;
	public Task didFinishClosing;

	bool originalValuesSet;

	int animationsClosed;

	bool closing;

	/// <summary>
	/// Computes the canvas size in world units: a 1080 by 1920 canvas at scale 0.01 gives 10.8 by
	/// 19.2, which is then used to place elements just off screen.
	/// </summary>
	void Awake() {
		var canvasRect = FindObjectOfType<Canvas>().GetComponent<RectTransform>();
		canvasScale = Mathf.Abs(canvasRect.localScale.x);
		screenSizeScaled.x = canvasRect.sizeDelta.x * canvasScale;
		screenSizeScaled.y = canvasRect.sizeDelta.y * canvasScale;
	}

	// Use this for initialization
	void Start () {
		setOriginalPositions();
		if (animationOnStart) {
			animate(false);
		}
	}

	void setOriginalPositions() {
		// Recorded only once, so reopening after a close does not capture an off-screen or zero
		// value.
		if (!originalValuesSet) {
			for (int i = 0; i < animations.Length; i++) {
				if (animations[i].animation == UIAnimationType.ScaleUp) {
					animations[i].originalValue = animations[i].transform.localScale;
				}
				else if (animations[i].animation == UIAnimationType.FadeIn) {
					animations[i].originalValue = animations[i].transform.GetComponent<Graphic>().color;
				}
				else {
					animations[i].originalValue = animations[i].transform.position;
				}
			}
			originalValuesSet = true;
		}
	}

	// Update is called once per frame
	void Update () {
		// The panel named ConnectPanel ignores the Escape key.
		if (Input.GetKeyDown(KeyCode.Escape) && gameObject.activeSelf && gameObject.name != "ConnectPanel") {
			close();
		}
	}

	public void open() {
		if (SceneManager.GetActiveScene().name == "menu") {
			MainUI.popupActive = true;
		}
		gameObject.SetActive(true);
		setOriginalPositions();
		animate(false);
		if (willOpenCallback != null) {
			willOpenCallback();
		}
	}

	public void close() {

		if (SceneManager.GetActiveScene().name == "menu") {
			MainUI.popupActive = false;
			Camera.main.GetComponent<Share>().Screenshot(false, .5f);
		}
		SoundManager.manager.playButtonClickSfx();
		animate(true);
		// Hiding banner through UniAds also brings back home_banner when in the menu scene.
		UniAds.shared.hideAd("banner");
		closing = true;
	}

	public void animate(bool reverse) {
		foreach (UIAnimation animation in animations) {
			animate(animation, reverse);
		}
	}

	public void animate(UIAnimation animation, bool reverse) {

		// A zero per-element duration falls back to the panel's duration.
		var d = animation.duration.Equals(0) ? duration : animation.duration; 
	
		float speed = 1;
		Vector3 originalPosition;
		Vector3 otherPosition;

		if (animation.animation == UIAnimationType.FadeIn) {
			var graphic = animation.transform.GetComponent<Graphic>();
			var originalColor = (Color)animation.originalValue;
			var otherColor = originalColor.colorWithAlpha(0);
			graphic.color = reverse ? originalColor : otherColor;
			// This speed makes the fade take half of d: alpha 1 with d 1 gives 2 per second, so
			// the fade is done in 0.5 s.
			speed = (originalColor.a - otherColor.a)/(d * .5f);
			AnimationController.controller.addColorAnimationFor(graphic, reverse ? otherColor : originalColor, speed, this);
		}
		else {
			originalPosition = (Vector3)animation.originalValue;
			otherPosition = originalPosition;

			if (animation.animation == UIAnimationType.ScaleUp) {
				// Scale speed is the length of the original scale over d: scale (1,1,1) with d 1
				// gives about 1.73 per second, so it reaches zero or full size in d.
				speed = otherPosition.magnitude / d;
				otherPosition = Vector3.zero;
				if (!reverse) animation.transform.localScale = otherPosition;
				AnimationController.controller.addScaleAnimationFor(animation.transform, reverse ? otherPosition : originalPosition, speed, this);
			}
			else {
				if(animation.animation == UIAnimationType.FromLeft || animation.animation == UIAnimationType.FromRight) {
					// The off-screen x is half the screen plus the element's scaled width. With a
					// 10.8 wide screen and a 300 wide element at scale 0.01, x is 8.4, or -8.4
					// from the left.
					var halfWidth = (screenSizeScaled.x * .5f);
					var width = Mathf.Abs(animation.transform.rect.width) * canvasScale;
					otherPosition.x = width + halfWidth;

					if (animation.animation == UIAnimationType.FromLeft) otherPosition.x = -otherPosition.x;

					// Speed uses the distance on the side the element slides from.
					speed = Mathf.Abs(otherPosition.x - originalPosition.x)/d;
				}
				else if(animation.animation == UIAnimationType.FromTop || animation.animation == UIAnimationType.FromBottom) {
					var height = Mathf.Abs(animation.transform.rect.height) * canvasScale;
					otherPosition.y = animation.animation == UIAnimationType.FromBottom ? -height -screenSizeScaled.y/2 : height + screenSizeScaled.y/2;

					speed = Mathf.Abs(otherPosition.y - originalPosition.y)/d;
				}
				if (!reverse) animation.transform.position = otherPosition;
				AnimationController.controller.addMovementAnimationFor(animation.transform, reverse ? otherPosition : originalPosition, speed, this);
			}
		}
	}

	public void completed () {

		// Completions that arrive while opening are ignored. While closing, the panel finishes
		// only when the count equals animations.Length, and the count is then reset for the next
		// close.
		if (closing) {
			animationsClosed++;
			if (animationsClosed == animations.Length) {
				gameObject.SetActive(false);
				closing = false;
				if (didFinishClosing != null) didFinishClosing();
				if (destroyOnClose == true) Destroy(gameObject);
				animationsClosed = 0;
			}
		}
	}



}

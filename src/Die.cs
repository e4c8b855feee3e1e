/*
 * Animates a six-sided die roll and reports the result. roll stores the value and starts a timed
 * sequence that Update advances each frame: the die grows and spins, shrinks back, snaps to the
 * face for the value, waits, then calls Delegate.didRoll. screwAnimating ends a running roll at
 * once with the same report, and roll calls it first, so an interrupted roll still reports its
 * number. The material colour eases toward whatever changeColor last set.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Die : MonoBehaviour {

	/// <summary>
	/// Euler angles for faces 1 to 6, indexed by value minus one, so roll must receive a value from
	/// 1 to 6.
	/// </summary>
	Vector3[] rotations = {
		new Vector3(0, 0, 0),
		new Vector3(0, 90, 0),
		new Vector3(90, 0, 0),
		new Vector3(180, 0, 0),
		new Vector3(180, -90, 0),
		new Vector3(90, 180, 0)
	};
	public float scaleIncrease = .3f;
	public float animationTime = 0.5f;
	public float waitTime = 0.5f;
	public float fadeSpeed = 2;
	public float speed = 300;
	public DieDelegate Delegate;
	Color color = Color.white;
	public bool animating;
	int animPhase;
	float timeSinceAnimation;
	Vector3 startScale;
	Vector3 finalScale;
	Renderer rend;
	ParticleSystem system;

	int num;

	/// <summary>
	/// The particle effect is looked up only in the scene at build index 1; elsewhere system stays
	/// null, so setPosition and the two higherNumbers methods need that scene.
	/// </summary>
	void Awake() {
		rend = GetComponent<Renderer>();
		if (SceneManager.GetActiveScene().buildIndex == 1) {
			system = GameObject.Find("DieEffect").GetComponent<ParticleSystem>();
			system.gameObject.SetActive(false);
		}
	}

	void Start () {
		startScale = transform.localScale;
		finalScale = startScale + new Vector3(scaleIncrease, scaleIncrease, scaleIncrease);
	}

	public void setPosition() {
		Vector3 pos = GameObject.Find("DicePosition").transform.position;
		setPosition(pos);
	}

	public void setPosition(Vector3 pos) {
		pos.z = transform.position.z;
		transform.position = pos;
		system.transform.position = new Vector3(pos.x, pos.y, system.transform.position.z);
	}

	// Update is called once per frame
	void Update () {
		// Each frame covers fadeSpeed times deltaTime of the remaining gap, so the colour
		// approaches the target with no fixed end time.
		rend.material.color = Color.Lerp(rend.material.color, color, fadeSpeed * Time.deltaTime);
		if (animating) {
			animate();
		}
	}

	public void showhigherNumbers() {
		system.gameObject.SetActive(true);
	}

	public void hidehigherNumbers() {
		system.gameObject.SetActive(false);
	}

	public void roll(int n) {
		if (animating)
			screwAnimating();
		num = n;
		animPhase = 0;
		animating = true;
		timeSinceAnimation = 0.0f;
	}

	/// <summary>
	/// With animationTime 0.5 and waitTime 0.5, phase 0 grows and spins until 0.5 s. Phase 1
	/// shrinks at 10 units per second until the scale equals startScale exactly, then sets the
	/// face. Phase 2 reports once the total time reaches 1.0 s, or on the next frame if shrinking
	/// ran past that.
	/// </summary>
	void animate() {
		timeSinceAnimation += Time.deltaTime;

		if (animPhase == 2) { 
			if (timeSinceAnimation >= animationTime + waitTime) {
				animating = false;
				if (Delegate != null) {
					Delegate.didRoll(num);
				}
			}
		} else if (animPhase == 1) {
			if (transform.localScale == startScale) {
			transform.eulerAngles = rotations[num - 1];
				animPhase = 2;
			} else {
				transform.localScale = Vector3.MoveTowards(transform.localScale, startScale, 10 * Time.deltaTime);
			}

		} else {
			transform.localScale = Vector3.MoveTowards(transform.localScale, finalScale, 10 * Time.deltaTime);
		}
		// The final face, once set, stays: the wait phase does not spin.
		if (animPhase < 2)
			transform.Rotate(new Vector3(speed * Time.deltaTime, speed * Time.deltaTime, 0));

		// Phase 2 is never downgraded: the value 1 is set only while phase is below 2.
		if (animPhase < 2 && timeSinceAnimation >= animationTime) {
			animPhase = 1;
		}


	}

	public void changeColor(Color color) {
		this.color = color;
	}

	public void screwAnimating() {

		if (!animating)
			return;

		animating = false;
		transform.eulerAngles = rotations[num - 1];
		if (Delegate != null)
			Delegate.didRoll(num);
		transform.localScale = startScale;
	}
}

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs tweens of position, scale and colour at a given speed (units a second). Tweens of one
/// transform run one after another in the order added (a pawn's legs); each tween starts from the
/// value its target has when it begins, and its completion, if any, gets completed() once.
/// Singleton kept across scenes; duplicates remove themselves in Awake.
/// </summary>
public class AnimationController : MonoBehaviour {

	public static AnimationController controller;

	enum Kind { Movement, Scale, Color }

	class Tween {
		public Kind kind;
		public Transform transform;
		public Graphic graphic;
		public Vector3 target;
		public Color targetColor;
		public float speed;
		public Space space;
		public AnimationCompletion completion;
	}

	// One queue a transform; the key order is the order the transforms first got a tween.
	// Keyed by reference, so a destroyed transform still finds its queue.
	readonly Dictionary<Transform, Queue<Tween>> queues = new Dictionary<Transform, Queue<Tween>>(System.Collections.Generic.ReferenceEqualityComparer.Instance);
	readonly List<Transform> order = new List<Transform>();

	void Awake() {
		if (controller == null) {
			controller = this;
			DontDestroyOnLoad(gameObject);
		}
		else if (controller != this) {
			Destroy(this);
		}
	}

	public void addMovementAnimationFor(Transform transform, Vector3 target, float speed, AnimationCompletion completion, Space space = Space.World) {
		add(new Tween { kind = Kind.Movement, transform = transform, target = target, speed = speed, completion = completion, space = space });
	}

	public void addScaleAnimationFor(Transform transform, Vector3 target, float speed, AnimationCompletion completion) {
		add(new Tween { kind = Kind.Scale, transform = transform, target = target, speed = speed, completion = completion });
	}

	public void addColorAnimationFor(Graphic graphic, Color target, float speed, AnimationCompletion completion) {
		add(new Tween { kind = Kind.Color, transform = graphic.transform, graphic = graphic, targetColor = target, speed = speed, completion = completion });
	}

	void add(Tween tween) {
		Queue<Tween> queue;
		if (!queues.TryGetValue(tween.transform, out queue)) {
			queue = new Queue<Tween>();
			queues[tween.transform] = queue;
			order.Add(tween.transform);
		}
		queue.Enqueue(tween);
	}

	void Update() {
		float dt = Time.deltaTime;
		// A completion may add tweens; they wait for the next frame.
		foreach (Transform key in order.ToArray()) {
			Queue<Tween> queue;
			if (!queues.TryGetValue(key, out queue) || queue.Count == 0) continue;
			Tween tween = queue.Peek();
			if (!alive(tween)) {
				queue.Dequeue();
				continue;
			}
			if (step(tween, dt)) {
				queue.Dequeue();
				if (tween.completion != null) tween.completion.completed();
			}
		}
		prune();
	}

	/// <summary>
	/// Puts every queued tween at its end, in order, calling each completion; tweens the
	/// completions add are finished too.
	/// </summary>
	public void completeAll() {
		while (true) {
			Tween tween = null;
			foreach (Transform key in order) {
				Queue<Tween> queue;
				if (queues.TryGetValue(key, out queue) && queue.Count > 0) {
					tween = queue.Dequeue();
					break;
				}
			}
			if (tween == null) break;
			if (!alive(tween)) continue;
			finish(tween);
			if (tween.completion != null) tween.completion.completed();
		}
		prune();
	}

	static bool alive(Tween tween) {
		return tween.kind == Kind.Color ? tween.graphic != null : tween.transform != null;
	}

	// Advances a tween by dt; true when it has reached its target.
	static bool step(Tween tween, float dt) {
		float distance = tween.speed * dt;
		if (tween.speed <= 0) {
			finish(tween);
			return true;
		}
		switch (tween.kind) {
		case Kind.Movement: {
				Vector3 current = tween.space == Space.Self ? tween.transform.localPosition : tween.transform.position;
				bool done;
				setPosition(tween, moveTowards(current, tween.target, distance, out done));
				return done;
			}
		case Kind.Scale: {
				bool done;
				tween.transform.localScale = moveTowards(tween.transform.localScale, tween.target, distance, out done);
				return done;
			}
		default: {
				Color current = tween.graphic.color;
				Color target = tween.targetColor;
				float dr = target.r - current.r, dg = target.g - current.g, db = target.b - current.b, da = target.a - current.a;
				float remaining = Mathf.Sqrt(dr * dr + dg * dg + db * db + da * da);
				if (remaining <= distance) {
					tween.graphic.color = target;
					return true;
				}
				tween.graphic.color = Color.Lerp(current, target, distance / remaining);
				return false;
			}
		}
	}

	static Vector3 moveTowards(Vector3 current, Vector3 target, float distance, out bool done) {
		Vector3 delta = target - current;
		float remaining = delta.magnitude;
		done = remaining <= distance;
		return done ? target : current + delta * (distance / remaining);
	}

	static void finish(Tween tween) {
		switch (tween.kind) {
		case Kind.Movement:
			setPosition(tween, tween.target);
			break;
		case Kind.Scale:
			tween.transform.localScale = tween.target;
			break;
		default:
			tween.graphic.color = tween.targetColor;
			break;
		}
	}

	static void setPosition(Tween tween, Vector3 position) {
		if (tween.space == Space.Self) tween.transform.localPosition = position;
		else tween.transform.position = position;
	}

	// Drops the queues that are empty or whose transform is gone.
	void prune() {
		for (int i = order.Count - 1; i >= 0; i--) {
			Transform key = order[i];
			Queue<Tween> queue;
			if (!queues.TryGetValue(key, out queue) || queue.Count == 0 || key == null) {
				queues.Remove(key);
				order.RemoveAt(i);
			}
		}
	}
}

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

/// <summary>
/// Hands work between threads: addForegroundTask (from any thread) runs the task on the main
/// thread in the next Update, in the order added; runTaskInBackground runs tasks one after another
/// on one background thread, which closeBGThread ends once its queue is done. Singleton kept
/// across scenes; duplicates remove themselves in Awake.
/// </summary>
public class Threading : MonoBehaviour {

	public static Threading threading;

	readonly Queue<Task> foregroundTasks = new Queue<Task>();

	BlockingCollection<Task> backgroundTasks;
	Thread backgroundThread;
	readonly object backgroundLock = new object();

	void Awake() {
		if (threading != null && threading != this) {
			Destroy(this);
			return;
		}
		threading = this;
		DontDestroyOnLoad(gameObject);
	}

	public void addForegroundTask(Task task) {
		lock (foregroundTasks) {
			foregroundTasks.Enqueue(task);
		}
	}

	void Update() {
		// Only the tasks queued before this frame's run; the ones they add wait a frame.
		Task[] tasks;
		lock (foregroundTasks) {
			if (foregroundTasks.Count == 0) return;
			tasks = foregroundTasks.ToArray();
			foregroundTasks.Clear();
		}
		foreach (Task task in tasks) {
			try {
				task();
			}
			catch (Exception e) {
				Debug.LogError("foreground task failed: " + e);
			}
		}
	}

	public void runTaskInBackground(Task task) {
		lock (backgroundLock) {
			if (backgroundThread == null) {
				BlockingCollection<Task> queue = new BlockingCollection<Task>();
				backgroundTasks = queue;
				backgroundThread = new Thread(() => runBackground(queue));
				backgroundThread.IsBackground = true;
				backgroundThread.Name = "Threading background";
				backgroundThread.Start();
			}
			backgroundTasks.Add(task);
		}
	}

	static void runBackground(BlockingCollection<Task> queue) {
		foreach (Task task in queue.GetConsumingEnumerable()) {
			try {
				task();
			}
			catch (Exception e) {
				Debug.LogError("background task failed: " + e);
			}
		}
	}

	/// <summary>
	/// Lets the background thread finish what is queued and end; a later runTaskInBackground
	/// starts a new one.
	/// </summary>
	public void closeBGThread() {
		lock (backgroundLock) {
			if (backgroundThread == null) return;
			backgroundTasks.CompleteAdding();
			backgroundTasks = null;
			backgroundThread = null;
		}
	}

	void OnDestroy() {
		closeBGThread();
	}
}

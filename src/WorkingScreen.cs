/*
 * Full-screen busy overlay reached through the static instance: Awake puts it in front of its
 * siblings and hides it, show sets its text and activates it, and hide queues deactivation as a
 * foreground task.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class WorkingScreen : MonoBehaviour {

	public static WorkingScreen instance;

	Text text;

	// Use this for initialization
	void Awake () {
		instance = this;
		text = transform.Find("Text").GetComponent<Text>();
		transform.SetAsLastSibling();
		gameObject.SetActive(false);
	}
	
	// Update is called once per frame
	void Update () {
	}

	public void show(string txt = "WORKING...") {
		text.text = txt;
		gameObject.SetActive(true);
	}

	IEnumerator _show(int timeout, Task onTimeout) {
		yield return new WaitForSeconds(timeout);
		onTimeout();
	}

	public void hide() {
		// The queued task also hides banner, which in the menu brings back home_banner.
		Threading.threading.addForegroundTask(new Task(()=> {
			if (SceneManager.GetActiveScene().name == "menu") {
				Camera.main.GetComponent<Share>().Screenshot(false, .5f);
			}

			UniAds.shared.hideAd("banner");

			gameObject.SetActive(false);
		}));
	}
}

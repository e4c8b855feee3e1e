using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// A modal alert with a title, a message and a row of buttons; a button runs its action (a null
/// action only closes) after the alert closes.
///
/// Prefab: Resources "AlertPopup", a GameObject with this component and a RectTransform, made
/// under the object named "Canvas" on each alert. Its children:
///   "Title"           Text
///   "Message"         Text
///   "ButtonsV"        RectTransform: parent of the buttons stacked top to bottom (showAlertV)
///   "ButtonsH"        RectTransform: parent of the buttons side by side (showAlertH, showErrorAlert)
///   "ButtonTemplate"  inactive Button (with an Image) whose child "Text" is a Text; copied once a
///                     button, the copies named "Button0", "Button1", ... in the given order.
/// </summary>
public class AlertPopup : MonoBehaviour {

	const string prefabName = "AlertPopup";
	const float buttonSpacing = 20f;

	static GameObject prefab;

	List<OnAlertButtonPressed> actions = new List<OnAlertButtonPressed>();

	public static void showErrorAlert(string title, string message, OnAlertButtonPressed onPressed = null) {
		show(title, message, new List<string> { "OK" }, new List<OnAlertButtonPressed> { onPressed }, false);
	}

	public static void showAlertV(string title, string message, List<string> buttons, List<OnAlertButtonPressed> actions) {
		show(title, message, buttons, actions, true);
	}

	public static void showAlertH(string title, string message, List<string> buttons, List<OnAlertButtonPressed> actions) {
		show(title, message, buttons, actions, false);
	}

	static void show(string title, string message, List<string> buttons, List<OnAlertButtonPressed> actions, bool vertical) {
		Debug.Log("alert: " + title + (string.IsNullOrEmpty(message) ? "" : " - " + message) + " [" + string.Join(" | ", buttons) + "]");
		if (prefab == null) prefab = Resources.Load<GameObject>(prefabName);

		GameObject canvas = GameObject.Find("Canvas");
		GameObject popupObject = canvas != null ? Instantiate(prefab, canvas.transform) : Instantiate(prefab);
		popupObject.transform.SetAsLastSibling();
		popupObject.GetComponent<AlertPopup>().set(title, message, buttons, actions, vertical);
		// A menu popup, as UIAnimator.open makes one: the back key does not stack another on it.
		if (SceneManager.GetActiveScene().name == "menu") MainUI.popupActive = true;
	}

	void set(string title, string message, List<string> buttons, List<OnAlertButtonPressed> actions, bool vertical) {
		transform.Find("Title").GetComponent<Text>().text = title;
		transform.Find("Message").GetComponent<Text>().text = message;

		Transform container = transform.Find(vertical ? "ButtonsV" : "ButtonsH");
		transform.Find("ButtonsV").gameObject.SetActive(vertical);
		transform.Find("ButtonsH").gameObject.SetActive(!vertical);

		Button template = transform.Find("ButtonTemplate").GetComponent<Button>();
		template.gameObject.SetActive(false);
		Vector2 size = template.GetComponent<RectTransform>().sizeDelta;

		this.actions = new List<OnAlertButtonPressed>();
		for (int i = 0; i < buttons.Count; i++) {
			// A missing action, like a null one, only closes.
			this.actions.Add(actions != null && i < actions.Count ? actions[i] : null);

			Button button = Instantiate(template, container);
			button.name = "Button" + i;
			button.gameObject.SetActive(true);
			button.transform.Find("Text").GetComponent<Text>().text = buttons[i];

			// No layout engine: the buttons are placed by hand, centred on the container.
			RectTransform rect = button.GetComponent<RectTransform>();
			float middle = (buttons.Count - 1) * 0.5f;
			rect.anchoredPosition = vertical
				? new Vector2(0f, (middle - i) * (size.y + buttonSpacing))
				: new Vector2((i - middle) * (size.x + buttonSpacing), 0f);

			int index = i;
			button.onClick.AddListener(() => pressed(index));
		}
	}

	void pressed(int index) {
		if (SceneManager.GetActiveScene().name == "menu") MainUI.popupActive = false;
		SoundManager.manager.playButtonClickSfx();
		gameObject.SetActive(false);
		Destroy(gameObject);
		OnAlertButtonPressed action = actions[index];
		if (action != null) action();
	}
}

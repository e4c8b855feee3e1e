using UnityEngine;

/// <summary>
/// Small helpers: colour shades, plural suffixes, the screen's notch and the local reminder.
/// </summary>
public static class MUtils {

	/// <summary>
	/// The colour with r, g and b times f; alpha is kept.
	/// </summary>
	public static Color multiplied(this Color color, float f) {
		return new Color(color.r * f, color.g * f, color.b * f, color.a);
	}

	public static Color colorWithAlpha(this Color color, float a) {
		return new Color(color.r, color.g, color.b, a);
	}

	/// <summary>
	/// "S" unless the quantity is exactly one, e.g. "1 WIN", "2 WINS".
	/// </summary>
	public static string suffixForQuantity(int quantity) {
		return suffixForQuantity("S", quantity);
	}

	public static string suffixForQuantity(string suffix, int quantity) {
		return quantity == 1 ? "" : suffix;
	}

	/// <summary>
	/// Pixels the safe area leaves out at the top of the screen (a notch or status bar).
	/// </summary>
	public static float notchTopSpace() {
		Rect safe = Screen.safeArea;
		return Mathf.Max(0f, Screen.height - (safe.y + safe.height));
	}

	/// <summary>
	/// Pixels the safe area leaves out at the bottom of the screen (a home indicator).
	/// </summary>
	public static float notchBottomSpace() {
		return Mathf.Max(0f, Screen.safeArea.y);
	}

	public static bool hasNotch() {
		return notchTopSpace() > 0f || notchBottomSpace() > 0f;
	}

	/// <summary>
	/// Sets the main camera's viewport: the safe area when safeAreaOnly, else the whole screen.
	/// canvasUnitsPerWorldUnit (the menu's canvas height over the camera's orthographic size) is
	/// not needed for that: with no renderer here the canvas is not redrawn to the viewport.
	/// </summary>
	public static void setCameraRect(bool safeAreaOnly, float canvasUnitsPerWorldUnit) {
		Camera camera = Camera.main;
		if (safeAreaOnly) {
			Rect safe = Screen.safeArea;
			camera.rect = new Rect(safe.x / Screen.width, safe.y / Screen.height, safe.width / Screen.width, safe.height / Screen.height);
		}
		else {
			camera.rect = new Rect(0f, 0f, 1f, 1f);
		}
	}

	/// <summary>
	/// No notification service here: the reminder is only written to the log.
	/// </summary>
	public static void setLocalNotification(string title, string message, int hours) {
		Debug.Log("local notification in " + hours + "h: " + title + " - " + message);
	}
}

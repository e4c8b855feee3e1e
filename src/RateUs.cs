using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Asks for a store rating after a run of wins: LudoBoard counts consecutive wins in winCounter,
/// and the menu calls RateUsNow on each return. Once the player rates, it never asks again.
/// </summary>
public class RateUs {

	public static int winCounter;
	public static RateUs rateUs = new RateUs();

	const int winsBeforeAsking = 3;
	const string ratedKey = "rated_app";
	const string storeUrl = "https://play.google.com/store/apps/details?id=com.ludoone.game";

	public void RateUsNow() {
		if (winCounter < winsBeforeAsking) return;
		if (Utils.prefs.get<int>(ratedKey, 0) == 1) return;
		winCounter = 0;

		List<string> buttons = new List<string> { "RATE NOW", "LATER" };
		List<OnAlertButtonPressed> actions = new List<OnAlertButtonPressed>();
		actions.Add(() => {
			Utils.prefs.set(ratedKey, 1);
			Utils.prefs.flushInBG();
			Application.OpenURL(storeUrl);
		});
		actions.Add(null);
		AlertPopup.showAlertH("ENJOYING LUDO ONE?", "PLEASE RATE US!", buttons, actions);
	}
}

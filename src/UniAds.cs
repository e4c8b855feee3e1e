/*
 * Persistent ad manager: the first instance survives scene loads and later copies destroy
 * themselves. Awake builds one AdObject for each configured AdParameters on the FB network, keyed
 * by name. Every public method looks ads up by that name, so an unknown name throws
 * KeyNotFoundException. showAd and hideAd swap banner and home_banner, and unloading a scene
 * destroys the native ads.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class UniAds : MonoBehaviour {

	public static UniAds shared;

	public AdParameters[] ads;

	[HideInInspector]
	public bool interstitialMenuShow;

	[HideInInspector]
	public bool interstitialGameShow = true;
	public int interstitialChancePercentage = 50;

	public bool isDebuggingAds = true;
	public bool adsEnabled = true;

	Dictionary<string, AdObject> adObjs = new Dictionary<string, AdObject>();

	[HideInInspector]
	public Canvas currentNativeParent;

	GameObject fbNativeAdPrefab;

	void Awake() {
		// Returning before subscribing means only the kept instance handles sceneUnloaded.
		if (shared == null) {
			shared = this;
			DontDestroyOnLoad(this.gameObject);
		} else {
			Destroy(this.gameObject);
			return;
		}

		fbNativeAdPrefab = Resources.Load<GameObject>("NativeAd");

		foreach(AdParameters parameters in ads) {
			AdObject newAd;

			if (parameters.adNetwork == AdNetwork.FB) {
				newAd = new FBAdObject() { fbNativeAdPrefab = fbNativeAdPrefab, adParent = gameObject };
			} 
			else {
				log("ad network " + parameters.adNetwork + " not supported");
				continue;
			}

			newAd.adParams = parameters;
			newAd.setDebugging(isDebuggingAds);
			// A repeated name replaces the earlier ad object.
			adObjs[parameters.name] = newAd;
		}

		// subscribe
		SceneManager.sceneUnloaded += sceneUnloaded;
	}

	/// <summary>
	/// Native ads live under the scene's Canvas, so they are destroyed with it, and home_banner is
	/// hidden on every scene unload.
	/// </summary>
	void sceneUnloaded(Scene scn) {
		// destroy native ads
		foreach(KeyValuePair<string, AdObject> kvp in adObjs) {
			if (kvp.Value.adParams.adType == AdType.FBNative) {
				kvp.Value.destroyAd();
			}
		}
		hideAd("home_banner");
	}

	void Update () {
	}

	public void loadAds(bool forceLoad) {
		foreach(KeyValuePair<string, AdObject> kvp in adObjs) {
			kvp.Value.load(forceLoad);
		}
	}

	public AdObject getAdObject(string name) {
		return adObjs[name];
	}

	/// <summary>
	/// Replaces rather than appends, so any show queued on the ad's onLoadCallback is dropped.
	/// </summary>
	public void setOnLoadCallback(string name, Task onLoadCallback) {
		var ad = adObjs[name];
		if (ad.isLoaded()) onLoadCallback();
		else ad.onLoadCallback = onLoadCallback;
	}

	public void loadAd(string name, bool forceLoad = false) {
		adObjs[name].load(forceLoad);
	}

	public bool isAdLoaded(string name) {
		return adObjs[name].isLoaded(); 
	}

	public void mayShowInterstitialAd(string SceneName) {
	}

	public void showAd(string name, AdShowParameters showParameters = AdShowParameters.None) {
		// home_banner is hidden even when ads are disabled.
		if (name == "banner") hideAd("home_banner");
		if (!adsEnabled) {
			log("Ads disabled!");
			return;
		}
		adObjs[name].show(showParameters);
	}

	public void hideAd(string name) {
		// In the menu, hiding banner shows home_banner: showAd(home_banner) hides nothing, and
		// banner is then moved off screen.
		if (name == "banner") {
			if (SceneManager.GetActiveScene().name == "menu") {
				showAd("home_banner");
			}
		}
		adObjs[name].hide(true);
	}

	/// <summary>
	/// Only banners are hidden, without reload; other ads stay loaded, but showAd refuses them.
	/// </summary>
	public void disableAds() {
		adsEnabled = false;

		foreach (var kvp in adObjs) {
			if (kvp.Value.adParams.adType == AdType.Banner) kvp.Value.hide(false);
		}
	}

	void log(object message) {
		Debug.Log("[Ads] " + message);
	}
}

/*
 * Drives Audience Network ads of four kinds behind the AdObject interface. load creates the SDK ad
 * in adobj and wires its callbacks, which move state from Loading to Loaded or back to NotLoaded.
 * show, hide and destroyAd cast adobj by adParams.adType, so that type must not change after a
 * load. If show comes before loading finishes, it queues itself on onLoadCallback, which adLoaded
 * runs once and then clears. Banner and native ads also own GameObjects, which later calls find by
 * the names load gives them.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using AudienceNetwork;

public class FBAdObject : AdObject {

	object adobj;

	public GameObject fbNativeAdPrefab;
	public GameObject adParent;

	/// <summary>
	/// With debugging on, this prepends a type-specific tag to both IDs in adParams. Banner,
	/// Interstitial and FBNative share one tag, Rewarded has its own, and other types get an empty
	/// prefix.
	/// </summary>
	public override void setDebugging(bool debugging) {
		if (debugging) {
			string prefix = "";
			switch(adParams.adType) {
			case AdType.Banner:
				prefix = "IMG_16_9_APP_INSTALL#";
				break;
			case AdType.Interstitial:
				prefix = "IMG_16_9_APP_INSTALL#";
				break;
			case AdType.FBNative:
				prefix = "IMG_16_9_APP_INSTALL#";
				break;
			case AdType.Rewarded:
				prefix = "VID_HD_16_9_46S_APP_INSTALL#";
				break;
			default:
				break;
			}
			adParams.iosID = prefix + adParams.iosID;
			adParams.androidID = prefix + adParams.androidID;
		}
	}

	/// <summary>
	/// A loaded ad returns early unless forceLoad is set, in which case destroyAd resets state
	/// first; a load already in flight is never restarted, even with forceLoad.
	/// </summary>
	public override void load(bool forceLoad) {
		if (state == AdLoadState.Loaded) {
			if (!forceLoad) return;
			destroyAd();
		}
		if (state == AdLoadState.Loading) {
			log("ad already loading");
			return;
		}
		state = AdLoadState.Loading;
		switch(adParams.adType) {
		case AdType.Interstitial:
			{
				InterstitialAd interstitialAd = new InterstitialAd(adId());
				interstitialAd.Register(adParent);
				interstitialAd.InterstitialAdDidLoad = adLoaded;
				interstitialAd.InterstitialAdDidFailWithError = adLoadFailed;
				interstitialAd.InterstitialAdWillLogImpression = adImpressionLogged;
				interstitialAd.InterstitialAdDidClose = adClosed;
				adobj = interstitialAd;

				interstitialAd.LoadAd();
			}
			break;
		case AdType.Banner:
			{
				GameObject bannerObj = new GameObject("BannerAd" + adParams.name);
				bannerObj.transform.parent = adParent.transform;
				AdView bannerAd = new AdView(adId(), AdSize.BANNER_HEIGHT_50);
				bannerAd.Register(bannerObj);
				bannerAd.AdViewDidLoad = adLoaded;
				// A failed banner is also destroyed, which removes its BannerAd holder object
				// along with the SDK object.
				bannerAd.AdViewDidFailWithError = (error) => {
					adLoadFailed(error);
					destroyAd();
				};
				bannerAd.AdViewWillLogImpression = adImpressionLogged;
				adobj = bannerAd; 

				bannerAd.LoadAd();
			}
			break;
		case AdType.Rewarded:
			{
				var videoAd = new RewardedVideoAd(adId());
				videoAd.Register(adParent.gameObject);

				videoAd.RewardedVideoAdDidLoad = () => {
					adLoaded();
				};

				videoAd.RewardedVideoAdDidFailWithError = (error) => {
					adLoadFailed(error);
				};

				videoAd.RewardedVideoAdWillLogImpression = () => {
					adImpressionLogged();
				};

				// Ad callbacks
				// Called when the user clicked on the ad.
				videoAd.RewardedVideoAdDidClick = () =>
				{
					Debug.Log ("RewardedVideo ad clicked.");
				};

				// Called when rewarded video has completed playing.
				videoAd.RewardedVideoAdDidSucceed = () =>
				{
					Debug.Log ("Rewarded video ad validated by server");
				};

				// Called when rewarded video failed to validate on server (client side)
				videoAd.RewardedVideoAdDidFail = () =>
				{
					Debug.Log ("Rewarded video ad not validated, or no response from server");
				};

				// Called when the rewarded video window is closed.
				videoAd.RewardedVideoAdDidClose = () =>
				{
					adClosed();
				};

				adobj = videoAd;

				videoAd.LoadAd();
			}
			break;
		case AdType.FBNative:
			{
				var rootCanvas = GameObject.Find("Canvas").transform;
				var nativeAdObj = GameObject.Instantiate(fbNativeAdPrefab, rootCanvas);
				nativeAdObj.name = "NativeAd" + adParams.name;
				NativeAd nativeAd = new NativeAd(adId());
				nativeAd.RegisterGameObject(nativeAdObj);
				nativeAd.NativeAdDidLoad = adLoaded;

				// native ad callbacks
				nativeAd.NativeAdDidDownloadMedia = () => {
					log("media downloaded");
				};
				nativeAd.NativeAdDidFailWithError = adLoadFailed;
				nativeAd.NativeAdWillLogImpression = adImpressionLogged;
				adobj = nativeAd;

				nativeAd.LoadAd();

				// The native prefab stays inactive and at the back of the canvas until show moves
				// it to the front and activates it.
				nativeAdObj.transform.SetAsFirstSibling();
				nativeAdObj.SetActive(false);
			}
			break;
		default:
			log("this ad type is not supported");
			break;
		}
	}

	/// <summary>
	/// True only with a live SDK object and a completed load: load failures null adobj, while
	/// destroyAd and closing reset state.
	/// </summary>
	public override bool isLoaded() {
		if (adobj == null) return false;
		return state == AdLoadState.Loaded;
	}

	public override void show(AdShowParameters showParameters) {

		// When not loaded, show is appended to onLoadCallback so earlier callbacks still run, and
		// a load starts only from NotLoaded. While Loading, the pending load's adLoaded calls show
		// again. If that load fails, the callback stays queued for the next successful load.
		if (!isLoaded()) {
			log("not loaded, loading...");
			if (onLoadCallback != null) onLoadCallback += () => {
				show(showParameters);
			}; else onLoadCallback = () => {
				show(showParameters);
			};
			if (state == AdLoadState.NotLoaded) load(true);
			return;
		}

		switch (adParams.adType) {
		case AdType.Interstitial:
			SoundManager.manager.MusicTemp(false);
			((InterstitialAd)adobj).Show();
			break;
		case AdType.Banner:
			{
				AdView adview = (AdView)adobj;
				if (showParameters == AdShowParameters.TopBanner) {
					// Top banners get an offset of 35 when MUtils.hasNotch reports a notch, and 0
					// otherwise.
					adview.Show(MUtils.hasNotch() ? 35 : 0);
				}
				else {
					adview.Show(AdPosition.BOTTOM);
				}
			}

			break;
		case AdType.Rewarded:
			((RewardedVideoAd)adobj).Show();
			break;
		case AdType.FBNative:
			{
				// Finds the instance load created under Canvas by its NativeAd name, brings it to
				// the front and fills it from the loaded ad.
				RectTransform rt = (RectTransform)GameObject.Find("Canvas").transform.Find("NativeAd" + adParams.name);
				rt.SetAsLastSibling();
				rt.gameObject.SetActive(true);
				setupNative(rt);
			}
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Banners are only moved off screen to -100 and keep their loaded state, so the next show
	/// reuses them; other types are destroyed and, when shouldLoadAd is set, reloaded without
	/// force.
	/// </summary>
	public override void hide(bool shouldLoadAd) {
		if (!isLoaded()) return;
		if (adParams.adType == AdType.Banner) {
			((AdView)adobj).Show(-100);
			log("hid ad");
		}
		else {
			destroyAd();
			if (shouldLoadAd) load(false);
		}
	}

	public override void destroyAd() {
		// State is reset before disposal, so isLoaded reports false even when adobj is already
		// null.
		state = AdLoadState.NotLoaded;

		switch (adParams.adType) {
		case AdType.Interstitial:
			{
				if (adParent.GetComponent<AdHandler>() != null) {
					UnityEngine.Object.Destroy(adParent.GetComponent<AdHandler>());
				}
				if (adobj != null) {
					((InterstitialAd)adobj).Dispose();
					adobj = null;
				}
			}
			break;
		case AdType.Banner:
			{
				if (adobj != null) {
					((AdView)adobj).Dispose();
					adobj = null;
				}
				// This matches the name load gave the banner's holder object.
				string name = "BannerAd" + adParams.name;
				Transform banner = adParent.transform.Find(name);
				if (banner != null) {
					UnityEngine.Object.Destroy(banner.gameObject);
				}
			}
			break;
		case AdType.Rewarded:
			{
				if (adobj != null) {
					((RewardedVideoAd)adobj).Dispose();
					adobj = null;
				}
			}
			break;
		case AdType.FBNative:
			{
				if (adobj != null) {
					((NativeAd)adobj).Dispose();
					adobj = null;
				}
				GameObject canvas = GameObject.Find("Canvas");
				if (canvas != null) {
					Transform nativeobj = canvas.transform.Find("NativeAd" + adParams.name);
					if (nativeobj != null) {
						UnityEngine.Object.Destroy(nativeobj.gameObject);
					}
				}
			}
			break;
		default:
			break;
		}
		log("destroyed ad");
	}

	/// <summary>
	/// Needs the prefab children MediaView, ActionButton, IconView, AdChoices, AdvertiserLabel,
	/// ContextLabel, BodyLabel and SponsoredLabel, with the button's text on its first child.
	/// </summary>
	void setupNative(RectTransform nativeObj) {

		NativeAd nativeAd = (NativeAd)adobj;
		nativeAd.RegisterGameObjectsForInteraction(
			(RectTransform)(nativeObj.Find("MediaView")), 
			(RectTransform)(nativeObj.Find("ActionButton")),
			(RectTransform)(nativeObj.Find("IconView")),
			null
		);

		nativeObj.Find("AdChoices").GetComponent<AdChoices>().SetAd(nativeAd);
		nativeObj.Find("AdvertiserLabel").GetComponent<Text>().text = nativeAd.AdvertiserName;
		nativeObj.Find("ContextLabel").GetComponent<Text>().text = nativeAd.SocialContext;
		nativeObj.Find("BodyLabel").GetComponent<Text>().text = nativeAd.Body;
		nativeObj.Find("SponsoredLabel").GetComponent<Text>().text = nativeAd.SponsoredTranslation;
		nativeObj.Find("ActionButton").GetChild(0).GetComponent<Text>().text = nativeAd.CallToAction;
	}

	/// <summary>
	/// Clearing after the call means each queued show runs once per load.
	/// </summary>
	void adLoaded() {
		log("loaded");
		state = AdLoadState.Loaded;
		if (onLoadCallback != null) onLoadCallback();
		onLoadCallback = null;
	}

	void adLoadFailed(string error) {
		log("failed to load: " + error);
		state = AdLoadState.NotLoaded;
		adobj = null;
	}

	/// <summary>
	/// State drops to NotLoaded on every close, but only rewarded ads dispose adobj here.
	/// onCompletion is not cleared, so it runs again on every later close.
	/// </summary>
	void adClosed() {
		state = AdLoadState.NotLoaded;
		if (adobj != null && adParams.adType == AdType.Rewarded) {
			((RewardedVideoAd)adobj).Dispose();
			adobj = null;
		}
		if (onCompletion != null) onCompletion();
		log("closed");
	}

	void adImpressionLogged() {
		log("logged impression");
	}

	/// <summary>
	/// Returns the adParent child named by getObjName, creating it under adParent when absent; for
	/// a Banner named home the name is Banner_home.
	/// </summary>
	GameObject getRegisterObj() {
		string objName = getObjName();
		Transform regObjTransform = adParent.transform.Find(objName);
		if (regObjTransform != null) return regObjTransform.gameObject;
		return new GameObject(objName) { transform = { parent = adParent.transform } };
	}

	string getObjName() {
		return adParams.adType.ToString() + "_" + adParams.name;
	}

	void log(object message) {
		Debug.Log("[FBAds] " + adParams.name + ": " + message);
	}

}

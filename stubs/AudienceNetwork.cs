// Stand-in for Facebook's Audience Network SDK for Unity (AudienceNetwork): banner, interstitial,
// rewarded video and native ads. No ad service is reachable here and nothing is drawn. LoadAd reports
// loaded at once (the DidLoad callback fires inside the call). Show of an interstitial logs the
// impression and reports closed at once; Show of a rewarded video also reports its reward
// (RewardedVideoAdDidSucceed) before the close. A shown interstitial or rewarded ad is used up and
// must be loaded again. AdView.Show, hiding and Dispose only record state. Register adds an AdHandler
// component to the given GameObject, as the SDK does.
using System;
using UnityEngine;

namespace AudienceNetwork
{
	public enum AdSize
	{
		BANNER_HEIGHT_50
	}

	public enum AdPosition
	{
		BOTTOM
	}

	/// <summary>The component an ad registers on its GameObject; the SDK dispatches its callbacks through it.</summary>
	public class AdHandler : MonoBehaviour
	{
	}

	/// <summary>What the ad kinds share: a placement id, a load state and disposal.</summary>
	public abstract class AdBase : IDisposable
	{
		public string PlacementId { get; private set; }
		public bool IsLoaded { get; protected set; }
		public bool IsDisposed { get; private set; }
		/// <summary>How many times the ad was shown (impressions logged).</summary>
		public int ShowCount { get; protected set; }

		protected AdBase(string placementId)
		{
			PlacementId = placementId;
		}

		public bool IsValid()
		{
			return !IsDisposed && IsLoaded;
		}

		protected static void register(GameObject gameObject)
		{
			gameObject.AddComponent<AdHandler>();
		}

		/// <summary>Loads at once; false when disposed.</summary>
		protected bool load(Action didLoad)
		{
			if (IsDisposed) return false;
			IsLoaded = true;
			if (didLoad != null) didLoad();
			return true;
		}

		public virtual void Dispose()
		{
			IsDisposed = true;
			IsLoaded = false;
		}
	}

	public class InterstitialAd : AdBase
	{
		public Action InterstitialAdDidLoad;
		public Action<string> InterstitialAdDidFailWithError;
		public Action InterstitialAdWillLogImpression;
		public Action InterstitialAdDidClose;

		public InterstitialAd(string placementId) : base(placementId)
		{
		}

		public void Register(GameObject gameObject)
		{
			register(gameObject);
		}

		public void LoadAd()
		{
			load(InterstitialAdDidLoad);
		}

		/// <summary>Shows the loaded ad, which the user closes at once; false when not loaded.</summary>
		public bool Show()
		{
			if (!IsValid()) return false;
			IsLoaded = false;
			ShowCount++;
			if (InterstitialAdWillLogImpression != null) InterstitialAdWillLogImpression();
			if (InterstitialAdDidClose != null) InterstitialAdDidClose();
			return true;
		}
	}

	public class RewardedVideoAd : AdBase
	{
		public Action RewardedVideoAdDidLoad;
		public Action<string> RewardedVideoAdDidFailWithError;
		public Action RewardedVideoAdWillLogImpression;
		public Action RewardedVideoAdDidClick;
		public Action RewardedVideoAdDidSucceed;
		public Action RewardedVideoAdDidFail;
		public Action RewardedVideoAdDidClose;

		public RewardedVideoAd(string placementId) : base(placementId)
		{
		}

		public void Register(GameObject gameObject)
		{
			register(gameObject);
		}

		public void LoadAd()
		{
			load(RewardedVideoAdDidLoad);
		}

		/// <summary>Plays the loaded video to its end: impression, reward, close; false when not loaded.</summary>
		public bool Show()
		{
			if (!IsValid()) return false;
			IsLoaded = false;
			ShowCount++;
			if (RewardedVideoAdWillLogImpression != null) RewardedVideoAdWillLogImpression();
			if (RewardedVideoAdDidSucceed != null) RewardedVideoAdDidSucceed();
			if (RewardedVideoAdDidClose != null) RewardedVideoAdDidClose();
			return true;
		}
	}

	public class AdView : AdBase
	{
		public Action AdViewDidLoad;
		public Action<string> AdViewDidFailWithError;
		public Action AdViewWillLogImpression;

		public bool IsShown { get; private set; }

		public AdView(string placementId, AdSize size) : base(placementId)
		{
		}

		public void Register(GameObject gameObject)
		{
			register(gameObject);
		}

		public void LoadAd()
		{
			load(AdViewDidLoad);
		}

		public bool Show(AdPosition position)
		{
			if (!IsValid()) return false;
			IsShown = true;
			logImpression();
			return true;
		}

		/// <summary>Places the banner at y points from the top; a negative y puts it off screen (hidden).</summary>
		public bool Show(double y)
		{
			if (!IsValid()) return false;
			IsShown = y >= 0;
			if (IsShown) logImpression();
			return true;
		}

		void logImpression()
		{
			ShowCount++;
			if (AdViewWillLogImpression != null) AdViewWillLogImpression();
		}

		public override void Dispose()
		{
			IsShown = false;
			base.Dispose();
		}
	}

	public class NativeAd : AdBase
	{
		public Action NativeAdDidLoad;
		public Action NativeAdDidDownloadMedia;
		public Action<string> NativeAdDidFailWithError;
		public Action NativeAdWillLogImpression;

		// The ad's content. No ad service answers here, so it is the stand-in's own text.
		public string AdvertiserName { get; private set; }
		public string SocialContext { get; private set; }
		public string Body { get; private set; }
		public string SponsoredTranslation { get; private set; }
		public string CallToAction { get; private set; }

		public NativeAd(string placementId) : base(placementId)
		{
		}

		public void RegisterGameObject(GameObject gameObject)
		{
			register(gameObject);
		}

		public void LoadAd()
		{
			if (IsDisposed) return;
			AdvertiserName = "Audience Network stand-in";
			SocialContext = "";
			Body = "Placement " + PlacementId;
			SponsoredTranslation = "Sponsored";
			CallToAction = "Learn More";
			if (load(NativeAdDidLoad) && NativeAdDidDownloadMedia != null) NativeAdDidDownloadMedia();
		}

		/// <summary>Binds the ad's views; the ad counts as seen (impression logged) once registered.</summary>
		public void RegisterGameObjectsForInteraction(RectTransform mediaView, RectTransform callToAction, RectTransform iconView, Camera camera = null)
		{
			if (!IsValid()) return;
			ShowCount++;
			if (NativeAdWillLogImpression != null) NativeAdWillLogImpression();
		}
	}

	/// <summary>The AdChoices badge of a native ad.</summary>
	public class AdChoices : MonoBehaviour
	{
		/// <summary>Would show the ad's AdChoices icon; nothing is drawn here.</summary>
		public void SetAd(NativeAd nativeAd)
		{
		}
	}
}

public enum AdShowParameters {
	None,
	TopBanner,
	BottomBanner
}

public enum AdType {
	Banner,
	Interstitial,
	Rewarded,
	FBNative
}

public enum AdNetwork {
	FB
}

public enum AdLoadState {
	NotLoaded,
	Loading,
	Loaded
}

/// <summary>
/// One ad slot as set in the inspector: its name, network, type and per-platform ids.
/// </summary>
[System.Serializable]
public class AdParameters {

	public string name;
	public AdNetwork adNetwork;
	public AdType adType;
	public string iosID;
	public string androidID;
}

/*
 * Base for the ad wrappers: each virtual method here does nothing or reports not loaded, and adId
 * returns the Android placement ID from adParams on every platform.
 */
using UnityEngine;

public class AdObject {

	public AdParameters adParams;

	public Task onLoadCallback;
	public Task onCompletion;

	protected AdLoadState state;

	public string adId() {
		return adParams.androidID;
	}

	public virtual void setDebugging(bool debugging) {
		
	}

	public virtual void load(bool forceLoad) {
		
	}

	public virtual bool isLoaded() {
		return false;
	}

	public virtual void show(AdShowParameters showParameters) {
		
	}

	public virtual void hide(bool shouldLoadAd) {
		
	}

	public virtual void destroyAd() {
		
	}
}

using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using AudienceNetwork;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

// Jobs 17 to 20: the spinner, ad rewards, in-app purchases and removing ads, through the menu scene
// that host/ builds (SpinnerUI, AdsUI, IAPs and UniAds on one canvas) and the ad and billing stand-ins.
public class CoinsAdsTests
{
	const string list = "Canvas/InAppPanel/Scroll View/Viewport/Content/";

	[Fact]
	public void SpinnerRollsAtOnceThenThroughTheAdAndPaysOnClientAndServer()
	{
		var dir = Harness.Boot();
		Harness.Register(Harness.UniqueName("spin"));
		Harness.Run("click Canvas/BottomButtons/SpinnerButton");
		Assert.Contains("SpinnerScreen/MultiplierText \"x1\"", Harness.Screen);
		Assert.Contains("SpinnerScreen/RollButton \"ROLL NOW!\"", Harness.Screen);
		Assert.Contains("RollButton/Counter/Text \"3\"", Harness.Screen);

		uint coins = PlayerInfo.myInfo.coins;
		var ad = Ad<RewardedVideoAd>("roll_rewarded");
		for (int spin = 1; spin <= 2; spin++) {
			Harness.Run("call SpinnerUI roll");
			Harness.Until(() => Harness.Shows("RollButton/Counter/Text \"" + (3 - spin) + "\""));
			var won = Regex.Match(Harness.Screen, @"YOU'VE WON (\d+)~~.*\((\d)x(\d)x1 = (\d+)\)");
			Assert.True(won.Success, Harness.Screen);
			uint n = uint.Parse(won.Groups[1].Value);
			Assert.Equal(int.Parse(won.Groups[2].Value) * int.Parse(won.Groups[3].Value), (int)n);
			Assert.Equal(coins += n, PlayerInfo.myInfo.coins);
			Assert.Contains("TimerText \"OR\\nROLL AGAIN IN 03:59:5", Harness.Screen);
		}
		// Only the second roll played the rewarded ad.
		Assert.Equal(1, ad.ShowCount);

		// The server added the same coins and counted the spins: a returning start reads them back.
		Harness.Boot(dir);
		Harness.Until(() => LBClient.universal.didInitialSetup);
		Assert.Equal(coins, PlayerInfo.myInfo.coins);
		Assert.Equal(1, MiscPlayerData.spinsLeft);
		Harness.NoExceptions();
	}

	[Fact]
	public void WatchedAdsPayTheRanksRewardsDownToTheCooldown()
	{
		Harness.Boot();
		Harness.Register(Harness.UniqueName("ads"));
		uint coins = PlayerInfo.myInfo.coins;
		Assert.Contains("FreeCoinsButton/InfoText \"+20~\"", Harness.Screen);

		Harness.Run("call AdsUI showAd true");
		Assert.Contains("AdPopUp/TitleText \"CONGRATULATIONS!\\nYOU'VE EARNED 20~\"", Harness.Screen);
		Assert.Contains("AdPopUp/WatchAd \"WATCH ANOTHER AD TO GET 30~\"", Harness.Screen);
		Assert.Contains("FreeCoinsButton/Counter/Text \"4\"", Harness.Screen);
		Assert.Equal(coins + 20, PlayerInfo.myInfo.coins);

		// A shown ad must load again: a press while it is not loaded says so and loads it.
		for (int i = 0; i < 10 && MiscPlayerData.adsLeft > 0; i++) Harness.Run("call AdsUI showAd true");
		Assert.Equal(0, MiscPlayerData.adsLeft);
		Assert.Equal(coins + 20 + 30 + 40 + 50 + 60, PlayerInfo.myInfo.coins);
		Assert.Matches("FreeCoinsButton/InfoText \"01:59:5\\d\"", Harness.Screen);
		Assert.DoesNotContain("FreeCoinsButton/Counter", Harness.Screen);

		Harness.Run("call AdsUI showAd true");
		Assert.Contains("\"You have to wait to watch more ads!\"", Harness.Screen);
		Assert.Equal(coins + 200, PlayerInfo.myInfo.coins);
		Harness.NoExceptions();
	}

	[Fact]
	public void InAppPanelListsTheStoresProductsAndABuyIsDeclined()
	{
		Harness.Boot();
		Harness.Register(Harness.UniqueName("iap"));
		Harness.Run("click Canvas/BottomButtons/ShopButton");
		var screen = Harness.Screen;
		var titles = screen.Split('\n').Where(l => l.Contains("IAPTitle(Clone)")).Select(l => l.Split('"')[1]);
		Assert.Equal(new[] { "MISC", "~~ BUY COINS", "BUY BUDDIES" }, titles);
		Assert.Contains(list + "IAPButton(Clone)/BuyBtn \"WATCH\"", screen);
		foreach (var id in IAPs.productIds) Assert.Contains(" " + id + " for $0.00", screen);

		uint coins = PlayerInfo.myInfo.coins;
		Harness.Run("click " + BuyButton("coins.100k"));
		Assert.Contains("Title \"PURCHASE FAILED\"", Harness.Screen);
		Assert.Contains("Message \"PaymentDeclined\"", Harness.Screen);
		Assert.Equal(coins, PlayerInfo.myInfo.coins);
		Harness.NoExceptions();
	}

	[Fact]
	public void WatchingRemovesAdsForTheSessionAfterTheyShowWhereTheCodeAsks()
	{
		Harness.Boot();
		Harness.Register(Harness.UniqueName("noads"));
		Assert.True(Ad<AdView>("home_banner").IsShown);

		// Game start: the top banner in place of the home banner, and the interstitial every other game.
		Harness.Run("click Canvas/GameModes/ComputerButton");
		Assert.True(Ad<AdView>("banner").IsShown);
		Assert.False(Ad<AdView>("home_banner").IsShown);
		Harness.Run("call ComputerGameUI play");
		Harness.Until(() => UnityEngine.Object.FindObjectOfType<LudoBoard>() != null);
		Assert.True(Ad<AdView>("banner").IsShown);
		Assert.Equal(1, Ad<InterstitialAd>("interstitial").ShowCount);

		// The leave dialog shows the native ad; CANCEL takes it away.
		Harness.Run("click Canvas/TopPanel/Buttons/LeaveButton");
		Assert.Contains("NativeAdfb_native/AdvertiserLabel \"Audience Network stand-in\"", Harness.Screen);
		Harness.Run("click Canvas/AlertPopup(Clone)/ButtonsH/Button1");
		Assert.DoesNotContain("NativeAdfb_native/", Harness.Screen);
		Harness.Run("click Canvas/TopPanel/Buttons/LeaveButton");
		Harness.Run("click Canvas/AlertPopup(Clone)/ButtonsH/Button0");
		Harness.Until(() => Harness.Screen.StartsWith("scene: menu"));
		Assert.True(Ad<AdView>("home_banner").IsShown);

		Harness.Run("click Canvas/BottomButtons/ShopButton");
		Harness.Run("click " + list + "IAPButton(Clone)/BuyBtn");
		Assert.Contains("Title \"Remove Ads\"", Harness.Screen);
		var ad = Ad<RewardedVideoAd>("removead_rewarded");
		Harness.Run("click Canvas/AlertPopup(Clone)/ButtonsV/Button0");
		Assert.Equal(1, ad.ShowCount);
		Assert.Contains("Title \"SUCCESS!\"", Harness.Screen);
		Assert.Contains("\"ALL ADS HAVE BEEN REMOVED FOR THIS SESSION\"", Harness.Screen);
		Assert.DoesNotContain("RemoveAdsButton", Harness.Screen);
		Assert.DoesNotContain("BuyBtn \"WATCH\"", Harness.Screen);
		Assert.False(Ad<AdView>("home_banner").IsShown);

		// For the rest of the session UniAds refuses to show them.
		Harness.Run("click Canvas/InAppPanel/CloseButton");
		Harness.Run("call MainUI quitGame");
		Assert.Contains("Title \"ARE YOU SURE?\"", Harness.Screen);
		Assert.DoesNotContain("NativeAdfb_native/", Harness.Screen);
		Harness.Run("click Canvas/GameModes/ComputerButton");
		Assert.False(Ad<AdView>("banner").IsShown || Ad<AdView>("home_banner").IsShown);
		Harness.NoExceptions();
	}

	[Fact]
	public void IAPValueReadsThousandsAndMillionsFromTheProductId()
	{
		PlayerLoop.Reset();
		var iaps = new GameObject("IAPs").AddComponent<IAPs>();
		var value = typeof(IAPs).GetMethod("valueForIAP", BindingFlags.NonPublic | BindingFlags.Instance);
		Func<string, uint> of = id => (uint)value.Invoke(iaps, new object[] { id });
		Assert.Equal(10000u, of("com.meldaro.ludoone.coins.10k"));
		Assert.Equal(500000u, of("com.meldaro.ludoone.coins.500k"));
		Assert.Equal(2500000u, of("com.meldaro.ludoone.coins.2.5m"));
		Assert.Equal(10000000u, of("com.meldaro.ludoone.coins.10m"));
		Assert.Equal(25u, of("com.meldaro.ludoone.buddies.25"));
	}

	[Fact]
	public void OwnedTwoXAndFullBuddySlotsAreRefusedBeforeTheStore()
	{
		FreshStore();
		Harness.Boot();
		Harness.Register(Harness.UniqueName("refuse"));
		StandardPurchasingModule.TestPurchasesSucceed = true;
		Harness.Run("click Canvas/BottomButtons/ShopButton");

		MiscPlayerData.is2xCoinEnabled = true;
		Harness.Run("click " + BuyButton("2xcoins"));
		Assert.Contains("Title \"ALREADY PURCHASED\"", Harness.Screen);
		Assert.Contains("\"YOU ALREADY HAVE 2X COINS!\"", Harness.Screen);

		// 10 more slots are refused from 240 on; below, the buy reaches the store and then the server,
		// which refuses an unpaid transaction.
		BuddiesUI.maxBuddies = 240;
		Harness.Run("click " + BuyButton("buddies.10"));
		Assert.Contains("Title \"BUDDY SLOTS FULL\"", Harness.Screen);
		BuddiesUI.maxBuddies = 239;
		Harness.Run("click " + BuyButton("buddies.10"));
		Harness.Until(() => Harness.Shows("\"Billing is unpaid here: the purchase was refused.\""));
		Assert.Equal(239, BuddiesUI.maxBuddies);
		Harness.NoExceptions();
	}

	[Fact]
	public void SpinAndAdCooldownsRefillWhenTheirTimersEnd()
	{
		Harness.Boot();
		Harness.Register(Harness.UniqueName("timers"));
		Harness.Run("click Canvas/BottomButtons/SpinnerButton");
		Harness.Run("call SpinnerUI roll");
		Harness.Until(() => Harness.Shows("YOU'VE WON"));
		Assert.Equal(2, MiscPlayerData.spinsLeft);
		MiscPlayerData.spinTimerEndTime = DateTime.UtcNow.AddSeconds(-1);
		Harness.Run("wait 1.1");
		Assert.Equal(3, MiscPlayerData.spinsLeft);
		Assert.Contains("RollButton/Counter/Text \"3\"", Harness.Screen);
		Assert.DoesNotContain("ROLL AGAIN IN", Harness.Screen);

		// The last ad starts the cooldown; at its end the ads are back.
		MiscPlayerData.adsLeft = 1;
		Harness.Run("call AdsUI showAd false");
		Assert.Equal(0, MiscPlayerData.adsLeft);
		Assert.Matches("FreeCoinsButton/InfoText \"01:59:5\\d\"", Harness.Screen);
		MiscPlayerData.adWatchTimerEndTime = DateTime.UtcNow.AddSeconds(-1);
		Harness.Run("wait 1.1");
		Assert.Equal(5, MiscPlayerData.adsLeft);
		Assert.Contains("FreeCoinsButton/InfoText \"+20~\"", Harness.Screen);
		Assert.Contains("FreeCoinsButton/Counter/Text \"5\"", Harness.Screen);
		Harness.NoExceptions();
	}

	/// <summary>The ad stand-in's object behind one of UniAds' ads.</summary>
	static T Ad<T>(string name) where T : class =>
		typeof(FBAdObject).GetField("adobj", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(UniAds.shared.getAdObject(name)) as T;

	/// <summary>
	/// The store stays initialised in IAPs' statics, bound to the IAPs that started it; a new
	/// process starts without it, as a buy that reaches ProcessPurchase needs.
	/// </summary>
	static void FreshStore() {
		foreach (var f in new[] { "m_StoreController", "m_StoreExtensionProvider" })
			typeof(IAPs).GetField(f, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
	}

	/// <summary>The in-app panel's buy button for the product whose id ends so.</summary>
	static string BuyButton(string idEnd) =>
		Harness.Screen.Split('\n').Where(l => l.StartsWith("text " + list) && l.Contains(idEnd + " for "))
			.Select(l => l.Substring(5, l.IndexOf(" \"") - 5).Replace("/Text", "/BuyBtn")).First();
}

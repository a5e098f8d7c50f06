/*
 * Drives the ad code end to end against a local AdServer. The constructor points the http_proxy
 * variable at that server, so each WWW made afterwards sends its request there, and Dispose
 * restores the variable and the ad statics. Each test builds a scene and runs frames with Until
 * while downloads finish. It then checks what AdsManager and the AdMob plugin fields hold, what
 * the server was asked for and what got cached.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

public class AdsTest : IDisposable {
	const string ConfigPage = "/adconfig.aspx?app=driftbasketball&platform=android";
	/// <summary>
	/// The delays come back as floats, InterstitialDelay 1 as 1f and InterstitialSpan 2 as 2f, and
	/// the Currency list gives the banner unit first and the interstitial unit second.
	/// </summary>
	const string Config = "<Ads Enabled=\"true\" ShowIcon=\"true\" Promo=\"no\" InterstitialDelay=\"1\" InterstitialSpan=\"2\">"
		+ "<AdMob Pubid=\"pub-7\" Currency=\"banner-unit,interstitial-unit\" Banner=\"100\" Interstitial=\"50\"/></Ads>";
	readonly string proxy = Environment.GetEnvironmentVariable("http_proxy");
	readonly AdServer server = new AdServer();

	public AdsTest () {
		Engine.Reset();
		ResetAds();
		// This runs after the reset and before any scene is built, so the first config download
		// already goes to the local server.
		Environment.SetEnvironmentVariable("http_proxy", server.Url);
	}

	// Other tests' matches run with the defaults again.
	public void Dispose () {
		ResetAds();
		server.Dispose();
		Environment.SetEnvironmentVariable("http_proxy", proxy);
	}

	// Runs frames, waiting a little for downloads between them, until done or ten seconds pass.
	static void Until (Func<bool> done) {
		// done is checked before each frame, so a condition that is already true runs no frame;
		// the 5 ms sleep gives the HttpClient task time to finish on its own thread.
		for (Stopwatch watch = Stopwatch.StartNew(); !done(); Thread.Sleep(5)) {
			Assert.True(watch.Elapsed.TotalSeconds < 10, "timed out");
			Engine.Frame();
		}
	}

	/// <summary>
	/// Only private static fields are found; a wrong name gives null, and the SetValue or GetValue
	/// call after it then throws.
	/// </summary>
	static FieldInfo Field (Type type, string name) { return type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic); }

	// AdsManager's state and the plugin's handlers as a new process has them.
	static void ResetAds () {
		Field(typeof(AdsManager), "initializeIt").SetValue(null, false);
		((IDictionary)Field(typeof(AdsManager), "adParams").GetValue(null)).Clear();
		((IDictionary)Field(typeof(AdsManager), "currencyHash").GetValue(null)).Clear();
		// 120 and 0 are the values the disabled-config case expects to find unchanged.
		AdsManager.interstitialDelay = 120;
		AdsManager.interstitialSpan = 0;
		AdMob.receivedAdEvent = AdMob.interstitialReceivedAdEvent = null;
		AdMob.destroyBanner();
	}

	[Fact]
	public void AdConfigDownloadedOrCachedDrivesTheAdPlugin () {
		server.Serve(ConfigPage, Config);
		MenuScene.Build();
		// The config showing up in PlayerPrefs under AdConfig marks the download as done and
		// cached.
		Until(() => PlayerPrefs.GetString("AdConfig") == Config);
		Assert.Contains(ConfigPage, server.Requests);
		Assert.Equal("pub-7", AdMob.publisherId);
		Assert.True(AdMob.bannerShown);
		Assert.Equal("banner-unit", AdMob.bannerUnit);
		// Portrait, because the screen is 1080 by 1920 after Engine.Reset; the offline case
		// switches to landscape.
		Assert.Equal(AdMobBanner.SmartBannerPortrait, AdMob.bannerType);
		Assert.Equal(AdMobLocation.BottomCenter, AdMob.bannerLocation);
		Assert.True(AdsManager.IsFeatureEnabled("ShowIcon"));
		Assert.False(AdsManager.IsFeatureEnabled("Promo"));
		Assert.False(AdsManager.IsFeatureEnabled("Missing"));
		Assert.Equal(1f, AdsManager.interstitialDelay);
		Assert.Equal(2f, AdsManager.interstitialSpan);

		// An arcade objective loaded past InterstitialDelay shows an interstitial, which pauses the match.
		Engine.Reset();
		// Neither reset clears interstitialsShown, so the count is compared with its value from
		// before the match.
		int shown = AdMob.interstitialsShown;
		Manager manager = Scenes.Play("Data/Arcade", 1, 1);
		// 150 frames are 2.5 s at 60 frames a second, past the 1 s InterstitialDelay.
		Engine.Frames(150);
		Assert.Equal(shown + 1, AdMob.interstitialsShown);
		Assert.Equal("interstitial-unit", AdMob.interstitialUnit);
		Assert.True(manager.UI.FindChild("Popup").gameObject.activeSelf);
		Engine.Frames(30);
		// Thirty more frames let the time scale settle at or near zero.
		Assert.InRange(Time.timeScale, 0, 0.01f);

		// Enabled="false": flags kept, but no delays read, no network set up and no banner.
		Engine.Reset();
		ResetAds();
		// The publisher id is changed too, so the assert below shows the plugin was not set up
		// again: publisherId still holds the first part's pub-7, which ResetAds leaves alone.
		string disabled = Config.Replace("Enabled=\"true\"", "Enabled=\"false\"").Replace("pub-7", "pub-off");
		server.Serve(ConfigPage, disabled);
		MenuScene.Build();
		Until(() => PlayerPrefs.GetString("AdConfig") == disabled);
		Assert.False(AdsManager.IsFeatureEnabled("Enabled"));
		Assert.True(AdsManager.IsFeatureEnabled("ShowIcon"));
		Assert.Equal(120f, AdsManager.interstitialDelay);
		Assert.Equal("pub-7", AdMob.publisherId);
		Assert.False(AdMob.bannerShown);

		// Offline, on a landscape screen: the cached copy is parsed.
		server.Dispose();
		Engine.Reset();
		ResetAds();
		PlayerPrefs.SetString("AdConfig", Config);
		Screen.SetResolution(1920, 1080, true);
		MenuScene.Build();
		// AdConfig already holds Config, so it cannot mark completion here, and the test waits for
		// the banner instead.
		Until(() => AdMob.bannerShown);
		Assert.Equal(AdMobBanner.SmartBannerLandscape, AdMob.bannerType);
		Assert.Equal("banner-unit", AdMob.bannerUnit);
		Assert.True(AdsManager.IsFeatureEnabled("ShowIcon"));
		Assert.Equal(1f, AdsManager.interstitialDelay);
		// The failed download must log no error.
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void PromoIconDownloadedCachedShownAndTapped () {
		byte[] image = { 0x89, (byte)'P', (byte)'N', (byte)'G', 1, 2, 3 };
		// The icon URL names another host, but with http_proxy pointed at the server that request
		// reaches it as /icons/drift.png, as the request list below shows.
		server.Serve("/iconad.aspx?app=drift", "<ad icon=\"http://ads.example/icons/drift.png\" name=\"Drift\" android_url=\"market://details?id=drift\"/>");
		server.Serve("/icons/drift.png", image);
		// Deleted so the first icon has to download; the image bytes are later read back from this
		// file.
		string cache = Path.Combine(Application.persistentDataPath, "iconad_drift.dat");
		File.Delete(cache);
		new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
		// The centre of the 1080 by 1920 screen, over the Ad child placed straight ahead at z 5.
		Input.mousePosition = new Vector3(540, 960, 0);
		// Each call builds an icon for app drift with an inactive Ad child, and the tests wait for
		// Ad to turn active.
		Func<AdIcon> icon = () => {
			GameObject go = new GameObject("PromoIcon", typeof(AdIcon));
			go.GetComponent<AdIcon>().appNames = new[] { "drift" };
			GameObject ad = Scenes.Child(go.transform, "Ad", typeof(Renderer), typeof(BoxCollider));
			ad.transform.position = new Vector3(0, 0, 5);
			ad.SetActive(false);
			return go.GetComponent<AdIcon>();
		};
		Func<AdIcon, GameObject> ad = i => i.transform.FindChild("Ad").gameObject;
		// A press and a release on separate frames.
		Action tap = () => {
			Input.SetMouseButton(0, true);
			Engine.Frame();
			Input.SetMouseButton(0, false);
			Engine.Frame();
		};
		FieldInfo gate = Field(typeof(AdIcon), "nextIconShown");

		AdIcon first = icon();
		Until(() => ad(first).activeSelf);
		Assert.Equal(new[] { "/iconad.aspx?app=drift", "/icons/drift.png" }, server.Requests);
		Assert.IsType<Texture2D>(ad(first).renderer.material.mainTexture);
		Assert.Equal(image, File.ReadAllBytes(cache));
		Assert.Equal("Drift", PlayerPrefs.GetString("IconAdText_drift"));
		tap();
		// A destroyed object compares false, so the tap removed the icon and opened its
		// android_url.
		Assert.False(first);
		Assert.Equal(new[] { "market://details?id=drift" }, Engine.UrlsOpened);

		// Within eight minutes no other icon loads; past that gate, within thirty minutes, the cache is shown.
		AdIcon second = icon();
		Engine.Frames(120);
		Assert.False(ad(second).activeSelf);
		// With the gate cleared and the server stopped, only the cached file and PlayerPrefs can
		// show the icon, and the request count stays at two.
		gate.SetValue(null, DateTime.MinValue);
		server.Dispose();
		second.LoadAd();
		Engine.Frames(61);
		Assert.True(ad(second).activeSelf);
		Assert.IsType<Texture2D>(ad(second).renderer.material.mainTexture);
		Assert.Equal(2, server.Requests.Count);
		tap();
		Assert.Equal(new[] { "market://details?id=drift", "market://details?id=drift" }, Engine.UrlsOpened);
		Assert.Empty(Engine.Errors);
	}
}

// Stand-in for the ad network plugin: nothing is shown; it records what the game asked for and
// answers a created banner with receivedAdEvent and a requested interstitial with
// interstitialReceivedAdEvent.
using System;

public enum AdMobBanner { SmartBannerPortrait, SmartBannerLandscape }
public enum AdMobLocation { TopLeft, BottomCenter }

public static class AdMob {
	public static Action receivedAdEvent;
	public static Action interstitialReceivedAdEvent;

	public static string publisherId { get; private set; }
	public static string bannerUnit { get; private set; }
	public static AdMobBanner bannerType { get; private set; }
	public static AdMobLocation bannerLocation { get; private set; }
	public static bool bannerShown { get; private set; }
	public static string interstitialUnit { get; private set; }
	public static int interstitialsShown { get; private set; }

	public static void init (string androidPublisherId, string iosPublisherId) {
		publisherId = androidPublisherId;
	}

	public static void createBanner (string androidUnitId, string iosUnitId, AdMobBanner type, AdMobLocation location) {
		bannerUnit = androidUnitId;
		bannerType = type;
		bannerLocation = location;
		bannerShown = true;
		if (receivedAdEvent != null) receivedAdEvent();
	}

	public static void destroyBanner () {
		bannerShown = false;
	}

	public static void requestInterstital (string androidUnitId, string iosUnitId) {
		interstitialUnit = androidUnitId;
		if (interstitialReceivedAdEvent != null) interstitialReceivedAdEvent();
	}

	public static void displayInterstital () {
		interstitialsShown++;
	}
}

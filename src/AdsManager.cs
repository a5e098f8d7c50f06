/*
 * Loads a remote ad configuration once per run, keeps it in PlayerPrefs as an offline fallback,
 * and drives banner and interstitial requests through static methods. CreateAdListener must be
 * called first with a MonoBehaviour that hosts the download coroutine. ParseConfig then fills the
 * feature flags, timing values, per-network currency strings and percentage lists, initializes
 * each network with a positive total, and requests a bottom banner. Network calls sit inside catch
 * blocks, so a failure ends that call silently.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using System.Globalization;

public class AdsManager
{
	public enum Networks {ADMOB};
	public enum AdTypes {BANNER, INTERSTITIAL};
	public enum AdAction {REUQEST, SHOW, HIDE = 4};
	public enum BannerPosition {TOP, BOTTOM};

	/// <summary>
	/// Keyed by Networks value, this holds the comma-separated Currency attribute, whose first
	/// entry is the banner unit and whose second is the interstitial unit.
	/// </summary>
	private static Hashtable currencyHash = new Hashtable();
	private static Hashtable adHash;
	private static bool initializeIt = false;
	/// <summary>
	/// Set by the last interstitial REQUEST, this decides whether a received interstitial is shown
	/// at once.
	/// </summary>
	private static bool showInterstitialAdLoaded = true;
	/// <summary>
	/// Holds each root attribute of the configuration, true only when its value is true in any
	/// letter case.
	/// </summary>
	private static Dictionary<string, bool> adParams = new Dictionary<string, bool>();
	private static float lastInterstitialShown = 0f;
	public static float interstitialDelay = 120f;
	public static float interstitialSpan = 0f;
	public static void CreateAdListener(MonoBehaviour mono)
	{
		if (!initializeIt)
		{
			initializeIt = true;
			mono.StartCoroutine(DownloadConfig());
		}
	}

	private static IEnumerator DownloadConfig()
	{
		string platform = "android";
		string appName = "driftbasketball";
		WWW www = new WWW("http://ads.example/adconfig.aspx?app=" + appName + "&platform=" + platform);
		yield return www;
		if (www.error == null)
		{
			string data = www.text;
			PlayerPrefs.SetString("AdConfig", data);
			ParseConfig(data);
		}
		else if (PlayerPrefs.GetString("AdConfig", string.Empty) != string.Empty){
			ParseConfig(PlayerPrefs.GetString("AdConfig", string.Empty));
		}
		www.Dispose();
	}

	/// <summary>
	/// Names not present in the configuration read as false.
	/// </summary>
	public static bool IsFeatureEnabled(string name){
		if(adParams.ContainsKey(name)){
			return adParams[name];
		}
		return false;
	}
	private static bool adsActive = true;
	private static void ParseConfig(string data)
	{
		if (data != string.Empty)
		{
			try
			{
				string[] types = new string[] { "Banner", "Interstitial" };
				XmlDocument dox = new XmlDocument();
				dox.XmlResolver = null;
				dox.LoadXml(data);
				adHash = new Hashtable();
				adsActive = true;
				XmlAttribute att = null;
				for(int i=0; i<dox.DocumentElement.Attributes.Count; i++){
					att = dox.DocumentElement.Attributes[i];
					adParams[att.Name] = att.Value.ToLower()=="true";
					// An attribute named enabled with value false turns off network setup, though
					// its flag is still stored.
					if(att.Name.ToLower() == "enabled" && att.Value.ToLower()=="false")
					{
						adsActive = false;
					}
				}
				if(adsActive){
					att = dox.DocumentElement.Attributes["InterstitialDelay"];
					if(att != null)
					{
						interstitialDelay = float.Parse(att.Value, CultureInfo.InvariantCulture);
					}
					att = dox.DocumentElement.Attributes["InterstitialSpan"];
					if(att != null)
					{
						interstitialSpan = float.Parse(att.Value, CultureInfo.InvariantCulture);
					}
					for (int i = 0; i < dox.DocumentElement.ChildNodes.Count; i++)
					{
						XmlNode node = dox.DocumentElement.ChildNodes[i];
						// Child nodes whose name starts with an underscore are skipped. Other
						// names must parse as a Networks value, case-insensitively, or the
						// exception ends the whole parse.
						if (!node.Name.StartsWith("_"))
						{
							string pubId = node.Attributes["Pubid"].Value;
							string sign = null;
							att = node.Attributes["Sign"];
							if(att!=null)
							{
								sign = att.Value;
							}
							att = node.Attributes["Currency"];
							if (att != null)
							{
								currencyHash[GetNetworkType(node.Name)] = att.Value;
							}
							int network = 0;
							for (int j = 0; j < types.Length; j++)
							{
								string s = types[j];
								att = node.Attributes[s];
								if (att != null)
							{
								// adHash maps each ad type to a list of percentage and network
								// entries. Zero or negative percentages are not listed and don't
								// count toward the total. Example: Banner 60 and Interstitial 0
								// add one banner entry and a total of 60, so the network is
								// initialized.
								ArrayList adTypeAL = (ArrayList)adHash[GetAdType(att.Name)];
								if (adTypeAL == null)
								{
									adTypeAL = new ArrayList();
									adHash[GetAdType(att.Name)] = adTypeAL;
								}
								int percentage = int.Parse(att.Value);
								if (percentage > 0)
								{
									network += percentage;
									Hashtable networkHash = new Hashtable();
									networkHash["percentage"] = percentage;
									networkHash["network"] = GetNetworkType(node.Name);
									adTypeAL.Add(networkHash);
								}
							}
						}
						if (network > 0)
						{
							InitNetwork(GetNetworkType(node.Name), pubId, sign);
						}
					}
				}
				}
				// The banner is requested even when ads are disabled. AdNetworkAction does nothing
				// when no Currency was stored for the network, because the Split throws into its
				// catch.
				AdNetworkAction(AdTypes.BANNER, Networks.ADMOB, AdAction.REUQEST, BannerPosition.BOTTOM, true);
			}
			catch
			{
			}
		}
	}
	
	private static AdTypes GetAdType(string name)
	{
		return (AdTypes)Enum.Parse(typeof(AdTypes), name.ToUpperInvariant());
	}

	private static Networks GetNetworkType(string name)
	{
		return (Networks)Enum.Parse(typeof(Networks), name.ToUpperInvariant());
	}
	
	private static void InitNetwork(Networks network, string publisherId, string signature)
	{
		try
		{
			AddHandlers(network);
			switch (network)
			{
			case Networks.ADMOB:
				// The publisher id is passed for both init arguments, and the signature is not
				// passed on.
				AdMob.init(publisherId, publisherId);
				break;
			}
		}
		catch
		{
		}
	}
	private static void AddHandlers(Networks network)
	{
		try
		{
			if (adsActive)
			{
				switch (network)
				{
				case Networks.ADMOB:
					AdMob.receivedAdEvent += AdmobAdEvent;
					AdMob.interstitialReceivedAdEvent += AdmobInterstitialReceivedAdEvent;
					break;
				}
			}
		}
		catch
		{
		}
	}
	
	public static void DeInitNetworks()
	{
		try
		{
			if (adsActive)
			{
			}
		}
		catch
		{
		}
	}
	
	public static void PauseNetworks()
	{
		try
		{
			if (adsActive)
			{
			}
		}
		catch
		{
		}
	}
	
	public static void ResumeNetworks()
	{
		try
		{
			if (adsActive)
			{
			}
		}
		catch
		{
		}
	}

	public static void AdNetworkAction(AdTypes type, Networks network, AdAction action, BannerPosition position, bool showWhenLoaded)
	{
		try
		{
			switch (network)
			{
			case Networks.ADMOB:
				// Example: Currency x,y gives banner unit x and interstitial unit y. A single
				// entry leaves cur[1] missing, so an interstitial request throws into the catch.
				string[] cur = ((string)currencyHash[network]).Split(new string[]{","}, StringSplitOptions.None);
				switch (type)
				{
				case AdTypes.BANNER:
					switch (action)
					{
					case AdAction.REUQEST:
						// A landscape screen gets the landscape smart banner, a portrait one the portrait banner.
						AdMob.createBanner(cur[0], cur[0], Screen.width>Screen.height?AdMobBanner.SmartBannerLandscape:AdMobBanner.SmartBannerPortrait, position==BannerPosition.BOTTOM?AdMobLocation.BottomCenter:AdMobLocation.TopLeft);
						break;
					case AdAction.HIDE:
						AdMob.destroyBanner();
						break;
					}
					break;
				case AdTypes.INTERSTITIAL:
					switch (action)
					{
					case AdAction.REUQEST:
						showInterstitialAdLoaded = showWhenLoaded;
						AdMob.requestInterstital(cur[1], cur[1]);
						break;
					case AdAction.SHOW:
						// Records the show time and tells Manager through a message that needs no
						// receiver.
						lastInterstitialShown = Time.time;
						AdMob.displayInterstital();
						if(Manager.me != null){
							Manager.me.SendMessage("InterstitialAdShown", SendMessageOptions.DontRequireReceiver);
						}
						break;
					}
					break;
				}
				break;
			}
		}
		catch
		{
		}
	}
	
	private static void AdmobAdEvent()
	{
	}
	private static void AdmobInterstitialReceivedAdEvent()
	{
		if (showInterstitialAdLoaded)
		{
			// The freshly received interstitial is shown only when the last request asked for it.
			AdNetworkAction(AdTypes.INTERSTITIAL, Networks.ADMOB, AdAction.SHOW, BannerPosition.TOP, false);
		}
	}
}

// Stand-in for the store billing plugin. It answers unpaid: billing is reported supported, but the
// product query and every purchase fail, unless a test's own call has listed products or allowed a
// purchase. Nothing else sets them.
using System;
using System.Collections.Generic;
using System.Linq;

public class GooglePurchase {
	public string productId;
}

public class GoogleSkuInfo {
	public string productId;
	public string price;
}

public static class GoogleIABManager {
	public static Action billingSupportedEvent;
	public static Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static Action<string> queryInventoryFailedEvent;
	public static Action<GooglePurchase> purchaseSucceededEvent;
	public static Action<string> purchaseFailedEvent;
}

public static class GoogleIAB {
	static List<GoogleSkuInfo> products = new List<GoogleSkuInfo>();
	static string purchasable;

	public static void setProductsForTest (params GoogleSkuInfo[] listed) { products = listed.ToList(); }
	public static void allowPurchaseForTest (string productId) { purchasable = productId; }

	/// <summary>
	/// Here billing is reported supported at once, inside init; the plugin itself reports it later,
	/// after binding to the store service.
	/// </summary>
	public static void init (string publicKey) {
		if (GoogleIABManager.billingSupportedEvent != null) GoogleIABManager.billingSupportedEvent();
	}
	public static void enableLogging (bool on) { }
	public static void setAutoVerifySignatures (bool on) { }
	public static void unbindService () { }
	public static void consumeProduct (string productId) { }

	public static void queryInventory (string[] productIds) {
		List<GoogleSkuInfo> found = products.Where(p => productIds.Contains(p.productId)).ToList();
		if (found.Count == 0) {
			if (GoogleIABManager.queryInventoryFailedEvent != null) GoogleIABManager.queryInventoryFailedEvent("no products");
		} else if (GoogleIABManager.queryInventorySucceededEvent != null) {
			// Owned purchases are always empty here.
			GoogleIABManager.queryInventorySucceededEvent(new List<GooglePurchase>(), found);
		}
	}

	public static void purchaseProduct (string productId) {
		if (productId == purchasable) {
			purchasable = null;
			if (GoogleIABManager.purchaseSucceededEvent != null) GoogleIABManager.purchaseSucceededEvent(new GooglePurchase { productId = productId });
		} else if (GoogleIABManager.purchaseFailedEvent != null) {
			GoogleIABManager.purchaseFailedEvent("purchase refused");
		}
	}
}

/*
 * Drives a car-selection screen. Awake hooks up the billing events, reads the saved car id and the
 * car table from the XML resource, and lays out the scene for the screen's shape. It then spawns a
 * display copy of the car and fills in its stats, price and credits. Credits, ownership and the
 * selected car all live in PlayerPrefs, so every step reads them again from there. Clicked routes
 * button ids: "next" starts a wipe-out animation and CarOut swaps in the following car; "buy"
 * either spends credits or opens the credits page, whose first opening starts the billing flow
 * that fills in coin-pack prices and credits completed purchases.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Xml;
using System.Globalization;

public class Profile : MonoBehaviour {

	// Use this for initialization
	void Awake () {
		// Billing handlers are attached first and detached again in OnDestroy through FinalizeIt,
		// so a reloaded scene does not leave old handlers on the static events.
		StartIt ();
		// Defaults to car 1 when nothing has been saved; ids are 1-based, which matches the
		// carInfo index carId-1.
		carId = PlayerPrefs.GetInt ("SelectedCar",1);
		// Must run before DrawCarInfo, which reads price and stats from carInfo.
		LoadXMLData ();
		ArrangeScreen ();
		DrawCarInfo ();
		DrawCredits ();

		if (GameObject.Find ("Music")) {
			GameObject.Find ("Music").GetComponent<AudioSource>().volume = 0.4f;
		}
	}
	
	void LoadXMLData ()
	{
		// Each child of the XML root describes one car; child order does not matter because the id
		// attribute picks the slot.
		string docString = Resources.Load ("Data/Cars").ToString();
		
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(docString);
		
		XmlNode root = doc.DocumentElement;
		XmlNodeList nodes = root.ChildNodes;
		
		// new: create an array to fill
		carInfo = new Hashtable[nodes.Count];
		
		// iterate all of the subnodes
		for(int i = 0; i < nodes.Count; i++ )
		{
			// get basic description from XML
			Hashtable h = new Hashtable();
			
			// Ids must run from 1 to the node count: an id of 0 or one above the count falls
			// outside carInfo, and a repeated id overwrites the earlier car.
			XmlNode node = nodes[i];
			
			//get the id
			int value = int.Parse(node.Attributes["id"].Value);
			
			//iterate the info
			h["name"] = node.SelectSingleNode("name").InnerText;
			// Numeric fields are parsed once here and stored boxed, so the (int) and (float) casts
			// in DrawCarInfo must match these types.
			h["speed"] = int.Parse(node.SelectSingleNode("speed").InnerText);
			h["power"] = int.Parse(node.SelectSingleNode("power").InnerText);
			h["weight"] = int.Parse(node.SelectSingleNode("weight").InnerText);
			h["trans"] = node.SelectSingleNode("trans").InnerText;
			// The invariant culture makes a value such as "2.5" parse the same on devices whose
			// locale uses a decimal comma.
			h["vacuum"]= float.Parse(node.SelectSingleNode("vacuum").InnerText, CultureInfo.InvariantCulture);
			h["price"] = int.Parse(node.SelectSingleNode("price").InnerText);

			// new: place it into the array we created earlier
			carInfo[value-1] = h;
		}
	}
	
	void DrawCarInfo ()
	{
		// Spawns the prefab "CARS/Car" plus the id 12 units left of carZeroPos, turned 135
		// degrees, and parents it so that CarOut finds it as carZeroPos's first child.
		Transform go = ((GameObject)Instantiate (Resources.Load ("CARS/Car" + carId), carZeroPos.position + Vector3.left * 12f, Quaternion.Euler (0f, 135f, 0f))).transform;
		go.parent = carZeroPos;
		go.localScale = Vector3.one * 2f;
		// The showroom copy spins in place and gets its own Animator so the wipe triggers can move
		// it.
		go.gameObject.AddComponent<TurnAround> ().speed = -10f;
		go.gameObject.AddComponent<AnimationEventHandler> ();
		animator = go.gameObject.AddComponent<Animator> ();
		animator.runtimeAnimatorController = controller;
		
		// Gameplay-only children are removed so the copy is just a display model; every car prefab
		// needs each of these children, or FindChild returns null and the call throws.
		Destroy (go.FindChild ("Basket").gameObject);
		Destroy (go.FindChild ("Direction").gameObject);
		Destroy (go.FindChild ("MissileHole").gameObject);
		Destroy (go.FindChild ("Colliders").gameObject);
		Destroy (go.FindChild ("Name").gameObject);

		//Remove all the scripts
		Component[] components = go.GetComponentsInChildren<Component> (true);
		for (int i = 0; i < components.Length; i++) {
			string type = components[i].GetType().ToString();

			switch(type){
			case "Inventory":
			case "UnityEngine.AudioSource":
			case "UnityEngine.WheelCollider":
			case "CarScript":
			case "DropShadow":
				Destroy(components[i]);
				break;
			}
		}

		Destroy (go.rigidbody);

		// priceToBuy is cached for the "buy" case in Clicked.
		priceToBuy = (int)carInfo[carId-1]["price"];
		bool car_own = PlayerPrefs.GetInt ("Car" + carId, 0) == 1;
		int myCredits = PlayerPrefs.GetInt ("MyCredits", initialCredits);
		// The Buy texture offset picks one half of its texture: x is 0.5 when credits cover the
		// price and 0 otherwise. For example, 11200 credits against a price of 12000 gives 0.
		GameObject.Find ("Scene").transform.FindChild ("Buy").renderer.material.mainTextureOffset = new Vector2 (myCredits>=priceToBuy?0.5f:0f, 0.5f);
		// Owned cars show Select; unowned ones show Buy, the lock and the price instead.
		GameObject.Find ("Scene").transform.FindChild ("Select").gameObject.SetActive (car_own);
		GameObject.Find ("Scene").transform.FindChild ("Buy").gameObject.SetActive (!car_own);
		GameObject.Find ("Scene").transform.FindChild ("Lock").gameObject.SetActive (!car_own);
		GameObject.Find ("Scene").transform.FindChild ("Price").gameObject.SetActive (!car_own);

		GameObject.Find ("Scene").transform.FindChild ("CarInfo").FindChild ("CarName").GetComponent<TextMesh> ().text = carInfo[carId-1]["name"].ToString();
		// "N0" formats with group separators and no decimals, so 1250 becomes "1,250" in an
		// English culture; "N1" below keeps one decimal.
		GameObject.Find ("Scene").transform.FindChild ("CarInfo").FindChild ("Speed").GetComponent<TextMesh> ().text = "Speed: " + ((int)carInfo[carId-1]["speed"]).ToString ("N0") + " km/h";
		GameObject.Find ("Scene").transform.FindChild ("CarInfo").FindChild ("Power").GetComponent<TextMesh> ().text = "Power: " + ((int)carInfo[carId-1]["power"]).ToString ("N0") + " HP";
		GameObject.Find ("Scene").transform.FindChild ("CarInfo").FindChild ("Weight").GetComponent<TextMesh> ().text = "Weight: " + ((int)carInfo[carId-1]["weight"]).ToString ("N0") + " kg";
		GameObject.Find ("Scene").transform.FindChild ("CarInfo").FindChild ("Trans").GetComponent<TextMesh> ().text = "Transmission: " + carInfo[carId-1]["trans"].ToString();
		GameObject.Find ("Scene").transform.FindChild ("CarInfo").FindChild ("Vacuum").GetComponent<TextMesh> ().text = "Vacuum Range: " + ((float)carInfo[carId-1]["vacuum"]).ToString ("N1") + " m";
		GameObject.Find ("Scene").transform.FindChild ("Price").GetComponent<TextMesh> ().text = "Cost: " + priceToBuy.ToString ("N0");
	}

	void DrawCredits ()
	{
		int myCredits = PlayerPrefs.GetInt ("MyCredits", initialCredits);
		// The shadow text is kept identical to the main text.
		GameObject.Find ("Scene").transform.FindChild ("Money").GetComponent<TextMesh> ().text = myCredits.ToString("N0");
		GameObject.Find ("Scene").transform.FindChild ("Money").FindChild ("Shadow").GetComponent<TextMesh> ().text = myCredits.ToString("N0");
	}

	// Update is called once per frame
	void Update () {
		// Escape closes the credits page when it is open, unless purchasing is set; otherwise it
		// returns to the menu.
		if (Input.GetKeyDown (KeyCode.Escape)) {
			if (GameObject.Find ("Scene").transform.FindChild ("CreditsPage").gameObject.activeSelf) {
				if(!purchasing)
					Clicked ("close");

			} else {
				Clicked ("home");
			}
		}
	}

	void Clicked (string id)
	{
		switch(id){
		// Only starts the wipe-out and hides the buttons; the car itself is swapped in CarOut.
		case "next":
			if(Statics.soundfx){
				wooshSound.Play();
			}

			animator.SetTrigger ("startWipingOut");

			GameObject.Find ("Scene").transform.FindChild ("Select").gameObject.SetActive (false);
			GameObject.Find ("Scene").transform.FindChild ("Buy").gameObject.SetActive (false);
			GameObject.Find ("Scene").transform.FindChild ("Lock").gameObject.SetActive (false);
			GameObject.Find ("Scene").transform.FindChild ("Price").gameObject.SetActive (false);
			break;
		case "select":
			// loading blocks repeated selects while the delayed load is pending; nothing here
			// resets it, because the scene is about to change.
			bool car_own = PlayerPrefs.GetInt ("Car" + carId, 0) == 1;
			if(car_own && !loading){
				loading = true;
				PlayerPrefs.SetInt ("SelectedCar", carId);
				if(Statics.soundfx){
					selectSound.Play();
				}
				StartCoroutine (LoadMenuAsync ());
			}
			break;
		case "home":
			Application.LoadLevel ("Menu");
			break;
		// With the default 11200 credits and a price of 10000, the car is marked owned and
		// selected and 1200 credits remain.
		case "buy":
			int myCredits = PlayerPrefs.GetInt ("MyCredits", initialCredits);
			if(myCredits >= priceToBuy){
				PlayerPrefs.SetInt ("Car" + carId, 1);
				PlayerPrefs.SetInt ("SelectedCar", carId);

				myCredits = myCredits-priceToBuy;
				PlayerPrefs.SetInt ("MyCredits", myCredits);

				if(Statics.soundfx){
					goldsSound.Play();
					purchaseSound.Play();
				}

				DrawCredits();

				GameObject.Find ("Scene").transform.FindChild ("Select").gameObject.SetActive (true);
				GameObject.Find ("Scene").transform.FindChild ("Buy").gameObject.SetActive (false);
				GameObject.Find ("Scene").transform.FindChild ("Price").gameObject.SetActive (false);
				// The lock is hidden after a short delay by LockParticle, so the particle effect
				// appears over it first.
				StartCoroutine(LockParticle());
			}else{
				if(Statics.soundfx){
					rejectSound.Play();
				}
				GameObject.Find ("Scene").transform.FindChild ("CreditsPage").gameObject.SetActive (true);
				// The product list is set and billing initialised only the first time the credits
				// page opens this way; later openings reuse the prices already shown.
				if(!requested){
					requested = true;
					productIdentifiers = new string[] {"coin100k", "coin500k", "coin1000k"};
					RequestProductsInfo();
				}
			}
			break;
		case "close":
			GameObject.Find ("Scene").transform.FindChild ("CreditsPage").gameObject.SetActive (false);
			break;
		case "coin100k":
		case "coin500k":
		case "coin1000k":
			// isOk becomes true once any product price has arrived, so the coin buttons do nothing
			// until then.
			if(isOk && !purchasing){
				PurchaseIt(id);
			}
			break;
		}
	}

	void OnDestroy ()
	{
		FinalizeIt ();
	}
	
	IEnumerator LoadMenuAsync() {
		// The one-second wait lets the select sound play before the menu loads.
		yield return new WaitForSeconds(1);
		
		Application.LoadLevelAsync("Menu");
	}

	IEnumerator LockParticle ()
	{
		// The effect spawns half a unit below the lock and 2 units along -z, and is destroyed
		// after 2 seconds.
		Destroy(Instantiate (magic, GameObject.Find ("Scene").transform.FindChild ("Lock").position + Vector3.down*0.5f + Vector3.back*2f, Quaternion.identity) as GameObject,2f);
		yield return new WaitForSeconds (0.1f);
		GameObject.Find ("Scene").transform.FindChild ("Lock").gameObject.SetActive (false);
	}

	void CarIn ()
	{

	}

	void CarOut ()
	{
		if (carZeroPos.childCount > 0) {
			Destroy (carZeroPos.GetChild (0).gameObject);	
		}
		
		carId ++;
		
		// Wraps after car 16, so the XML must hold at least 16 cars, or carInfo[carId-1] goes out
		// of range.
		if (carId > 16) {
			carId = 1;				
		}
		
		DrawCarInfo ();
		
		animator.SetTrigger ("startWipingIn");
	}
	
	void ArrangeScreen ()
	{
		// Measures the offset from a 9:16 aspect. At 1080x1920 the ratio is 0 and the layout is
		// left alone. At 1536x2048 (0.75) it is 0.1875, which shifts Home left by 1.3125 units and
		// Back right by 3.75.
		float ratio = (float)Screen.width / Screen.height - 0.5625f;
		
		Transform scene = GameObject.Find ("Scene").transform;
		scene.FindChild ("Home").Translate (Vector3.left * ratio * 7f);
		scene.FindChild ("Driver").Translate (Vector3.left * ratio * 6f);
		scene.FindChild ("Next").transform.Translate (Vector3.right * ratio * 7f);
		scene.FindChild ("Money").transform.Translate (Vector3.right * ratio * 7f);
		scene.FindChild ("Back").transform.Translate (Vector3.right * ratio * 20f);
		scene.FindChild ("CarInfo").transform.Translate (Vector3.right * ratio * 3f);
	}

	void ShowMessage (string error)
	{
	}
	
	void Purchased (string productId)
	{
		// An unknown product id adds nothing, but the method still saves, plays the sound and
		// closes the page.
		int myCredits = PlayerPrefs.GetInt ("MyCredits", initialCredits);
		switch(productId){
		case "coin100k":
			myCredits = myCredits + 100000;
			break;
		case "coin500k":
			myCredits = myCredits + 500000;
			break;
		case "coin1000k":
			myCredits = myCredits + 1000000;
			break;
		}
		PlayerPrefs.SetInt ("MyCredits", myCredits);
		if(Statics.soundfx){
			goldsSound.Play();
		}
		GameObject.Find ("Scene").transform.FindChild ("CreditsPage").gameObject.SetActive (false);

		DrawCredits();

		// After any credit pack, the Buy button shows its affordable half without comparing the
		// credits against the price.
		GameObject.Find ("Scene").transform.FindChild ("Buy").renderer.material.mainTextureOffset = new Vector2 (0.5f, 0.5f);


	}
	
	void ProductInfoReceived (string productId, string price)
	{
		Transform creditsPage = GameObject.Find ("Scene").transform.FindChild ("CreditsPage");
		// Each price goes to the CreditsPage child named after its product id.
		creditsPage.FindChild (productId).GetComponent<TextMesh> ().text = price;

		ShowMessage ("Products loaded. You can purchase now.");
		isOk = true;
	}

	void ProductInfoError ()
	{
		Transform creditsPage = GameObject.Find ("Scene").transform.FindChild ("CreditsPage");
		creditsPage.FindChild ("coin100k").GetComponent<TextMesh> ().text = "Error!";
		creditsPage.FindChild ("coin500k").GetComponent<TextMesh> ().text = "Error!";
		creditsPage.FindChild ("coin1000k").GetComponent<TextMesh> ().text = "Error!";
		ShowMessage ("Error Occured. Can't get product info.");

		// Clearing purchasing lets Escape close the credits page again.
		purchasing = false;
	}
	
	void StartIt ()
	{
		// The billing flow runs in this order: init in RequestProductsInfo, the billing-supported
		// event, an inventory query, then either prices or the error texts.
		GoogleIABManager.billingSupportedEvent += BillingSupportedEvent;
		GoogleIABManager.purchaseSucceededEvent += PurchaseSucceededEvent;
		GoogleIABManager.queryInventorySucceededEvent += QueryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent += QueryInventoryFailedEvent;
		GoogleIABManager.purchaseFailedEvent += PurchaseFailedEvent;
	}
	
	void PurchaseFailedEvent (string error)
	{
		purchasing = false;
		ShowMessage ("Purchase Failed : " + error);
	}
	
	void QueryInventoryFailedEvent (string error)
	{
		ProductInfoError ();
	}
	
	void PurchaseSucceededEvent (GooglePurchase purchase)
	{
		Purchased (purchase.productId);
		// Consuming the product lets the same coin pack be bought again.
		GoogleIAB.consumeProduct (purchase.productId);
	}
	
	void BillingSupportedEvent ()
	{
		// Uses productIdentifiers, which the first "buy" without enough credits sets before init.
		GoogleIAB.queryInventory (productIdentifiers);
	}
	
	void QueryInventorySucceededEvent (List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
	{
		// Any exception raised while handling the result is swallowed.
		try {
			// An empty list shows the error texts; the loop below then does nothing.
			if (skus.Count == 0) {
				ProductInfoError ();
			}
			
			foreach (GoogleSkuInfo sku in skus) {
				ProductInfoReceived (sku.productId, sku.price);
			}

			purchasing = false;
		} catch {
		}
	}
	
	void RequestProductsInfo ()
	{
		// Init failures are swallowed, which leaves the coin prices unset and isOk false.
		try {
			// put your app's public key here
			GoogleIAB.init ("YOUR_GOOGLE_PLAY_PUBLIC_KEY");
			// enable logging if you would to see diagnostic messages
			GoogleIAB.enableLogging (false);
			GoogleIAB.setAutoVerifySignatures (true);
		} catch {
		}
	}
	
	void FinalizeIt ()
	{
		GoogleIABManager.billingSupportedEvent -= BillingSupportedEvent;
		GoogleIABManager.purchaseSucceededEvent -= PurchaseSucceededEvent;
		GoogleIABManager.queryInventorySucceededEvent -= QueryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent -= QueryInventoryFailedEvent;
		GoogleIABManager.purchaseFailedEvent -= PurchaseFailedEvent;
		
		// Ends the billing connection when the screen is destroyed.
		GoogleIAB.unbindService ();
	}
	
	void PurchaseIt (string product)
	{
		GoogleIAB.purchaseProduct (product);
	}
	
	void Restore ()
	{
		// Queries the same product list as the billing-supported callback.
		GoogleIAB.queryInventory (productIdentifiers);
	}

	//initial credits
	int initialCredits = 11200;

	public AudioSource rejectSound;
	public AudioSource goldsSound;
	public AudioSource selectSound;
	public AudioSource wooshSound;
	public AudioSource purchaseSound;
	/// <summary>
	/// Parent for the displayed car; CarOut treats its first child as the current car.
	/// </summary>
	public Transform carZeroPos;
	public GameObject magic;
	
	/// <summary>
	/// Supplies the "startWipingOut" and "startWipingIn" triggers used by Clicked and CarOut.
	/// </summary>
	public RuntimeAnimatorController controller;
	private bool loading;
	private Animator animator;
	private int carId;
	private Hashtable[] carInfo;
	private int priceToBuy;
	private string[] productIdentifiers;
	/// <summary>
	/// Set when product info arrives and never cleared here.
	/// </summary>
	private bool isOk;
	private string[] prodIdList;
	private bool purchasing;
	private bool requested;
}

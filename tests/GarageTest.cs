/*
 * Builds the garage scene's objects by name under a Scene root, opens a Profile on the main camera
 * for a chosen car, and sends Clicked messages to check stats, prices, credits, the store page and
 * the way back to the menu. Credits start at 11,200, and the store offers nothing unless a test
 * sets products.
 */
using UnityEngine;
using Xunit;

public class GarageTest {
	readonly Transform scene;

	public GarageTest () {
		Engine.Reset();
		// With no products, store prices show Error! and no pack can be bought.
		GoogleIAB.setProductsForTest();
		Statics.soundfx = true;
		Scenes.Cars();
		scene = new GameObject("Scene").transform;
		foreach (string name in new[] { "Buy", "Select", "Lock", "Home", "Driver", "Next", "Back" })
			Scenes.Child(scene, name, typeof(Renderer));
		Scenes.Child(scene, "Price", typeof(TextMesh));
		Transform info = Scenes.Child(scene, "CarInfo").transform;
		foreach (string name in new[] { "CarName", "Speed", "Power", "Weight", "Trans", "Vacuum" })
			Scenes.Child(info, name, typeof(TextMesh));
		Scenes.Child(Scenes.Child(scene, "Money", typeof(TextMesh)).transform, "Shadow", typeof(TextMesh));
		GameObject credits = Scenes.Child(scene, "CreditsPage");
		foreach (string name in new[] { "coin100k", "coin500k", "coin1000k" })
			Scenes.Child(credits.transform, name, typeof(TextMesh));
		credits.SetActive(false);
	}

	/// <summary>
	/// The camera stays inactive while Profile's sounds and positions are set, so they are in place
	/// when it wakes; one frame then shows the selected car.
	/// </summary>
	Profile Open (int selectedCar) {
		PlayerPrefs.SetInt("SelectedCar", selectedCar);
		GameObject cam = new GameObject("Main Camera", typeof(Camera), typeof(AudioSource)) { tag = "MainCamera" };
		cam.SetActive(false);
		Profile profile = cam.AddComponent<Profile>();
		profile.rejectSound = profile.goldsSound = profile.selectSound = profile.wooshSound = profile.purchaseSound = cam.audio;
		profile.carZeroPos = new GameObject("CarZero").transform;
		profile.magic = Engine.Prefab(new GameObject("Magic"));
		cam.SetActive(true);
		Engine.Frame();
		return profile;
	}

	string Text (string path) {
		Transform t = scene;
		// Walks a slash-separated path of child names under the scene root.
		foreach (string name in path.Split('/')) t = t.FindChild(name);
		return t.GetComponent<TextMesh>().text;
	}
	bool Shown (string name) { return scene.FindChild(name).gameObject.activeSelf; }

	[Fact]
	public void StatsShowAndNextWrapsToTheFirstCar () {
		Profile profile = Open(16);
		Assert.Equal("Prototype", Text("CarInfo/CarName"));
		Assert.Equal("Speed: 280 km/h", Text("CarInfo/Speed"));
		Assert.Equal("Transmission: AWD", Text("CarInfo/Trans"));
		Assert.Equal("Vacuum Range: 6.8 m", Text("CarInfo/Vacuum"));
		Assert.Equal("Cost: 300,000", Text("Price"));
		Assert.Equal("11,200", Text("Money"));
		Transform car = profile.carZeroPos.GetChild(0);
		// The garage model has no basket and no CarScript.
		Assert.Null(car.FindChild("Basket"));
		Assert.Null(car.GetComponent<CarScript>());

		// next only starts the wipe-out and hides Buy; the car's CarOut event swaps in the next
		// car, wrapping from 16 to the first.
		Camera.main.SendMessage("Clicked", "next");
		Assert.True(car.GetComponent<Animator>().GetBool("startWipingOut"));
		Assert.False(Shown("Buy"));
		car.SendMessage("CarOut");
		Engine.Frame();
		Assert.Equal("Pickup", Text("CarInfo/CarName"));
		Assert.Equal(1, profile.carZeroPos.childCount);
		Assert.True(profile.carZeroPos.GetChild(0).GetComponent<Animator>().GetBool("startWipingIn"));
	}

	[Fact]
	public void StatsReadTheSameUnderACommaDecimalCulture () {
		Scenes.WithCommaDecimals(() => Open(16));
		// The decimal separator follows the current culture.
		Assert.Equal("Vacuum Range: 6,8 m", Text("CarInfo/Vacuum"));
	}

	[Fact]
	public void BuyingWithoutEnoughCreditsOpensTheUnpaidStore () {
		Open(16);
		Camera.main.SendMessage("Clicked", "buy");
		Assert.True(Shown("CreditsPage"));
		Assert.Equal("Error!", Text("CreditsPage/coin500k"));
		Camera.main.SendMessage("Clicked", "coin500k");
		// With no products, the pack click leaves the credits and car 16 unchanged.
		Assert.Equal(11200, PlayerPrefs.GetInt("MyCredits", 11200));
		Assert.Equal(0, PlayerPrefs.GetInt("Car16"));
		Input.SetKey(KeyCode.Escape, true);
		Engine.Frame();
		Assert.False(Shown("CreditsPage"));

		Camera.main.SendMessage("Clicked", "select");
		// Selecting a car that is not owned loads nothing.
		Engine.Frames(90);
		Assert.Empty(Engine.ScenesRequested);
	}

	[Fact]
	public void ACoinPackTheStoreSellsAddsItsCredits () {
		GoogleIAB.setProductsForTest(new GoogleSkuInfo { productId = "coin100k", price = "$0.99" });
		GoogleIAB.allowPurchaseForTest("coin100k");
		Open(16);
		Camera.main.SendMessage("Clicked", "buy");
		Assert.Equal("$0.99", Text("CreditsPage/coin100k"));
		Camera.main.SendMessage("Clicked", "coin100k");
		// The 100,000 pack is added to 11,200, the store closes and the money text updates.
		Assert.Equal(111200, PlayerPrefs.GetInt("MyCredits"));
		Assert.Equal("111,200", Text("Money"));
		Assert.False(Shown("CreditsPage"));
		Assert.Equal(new Vector2(0.5f, 0.5f), scene.FindChild("Buy").renderer.material.mainTextureOffset);
	}

	[Fact]
	public void BuyingWithEnoughCreditsThenSelectingGoesBackToTheMenu () {
		Open(2);
		Camera.main.SendMessage("Clicked", "buy");
		// Car 2 costs 8,000, so 11,200 less 8,000 leaves 3,200, and Car2 is marked as owned.
		Assert.Equal(3200, PlayerPrefs.GetInt("MyCredits"));
		Assert.Equal(1, PlayerPrefs.GetInt("Car2"));
		Assert.Equal("3,200", Text("Money"));
		Assert.True(Shown("Select"));
		Assert.False(Shown("Buy"));

		Camera.main.SendMessage("Clicked", "select");
		Assert.Equal(2, PlayerPrefs.GetInt("SelectedCar"));
		// The menu is requested between 30 and 70 frames after select.
		Engine.Frames(30);
		Assert.Empty(Engine.ScenesRequested);
		Engine.Frames(40);
		Assert.Equal(new[] { "Menu" }, Engine.ScenesRequested);
	}
}

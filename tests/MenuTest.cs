/*
 * Drives the menu scene built by MenuScene.Build through "Clicked" messages sent to the main
 * camera. It checks that option toggles are written to PlayerPrefs and shown as texture offsets or
 * marks. It checks that modes open the Profile scene until a car is selected, and load their level
 * once one is. It also checks that the toOptions flag opens the options screen once.
 */
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class MenuTest {
	public MenuTest () {
		Engine.Reset();
		Statics.soundfx = Statics.music = true;
		Statics.toOptions = false;
		// These statics are set by other test classes, so each menu test clears them before
		// building.
		Manager.currentLevel = null;
	}

	/// <summary>
	/// The toggles show their state as texture offsets: 0.5 on the y axis when on and 0 when off.
	/// </summary>
	static Vector2 Offset (string name) { return GameObject.Find(name).renderer.material.mainTextureOffset; }
	static bool Marked (string name) { return GameObject.Find(name).transform.GetChild(0).gameObject.activeSelf; }
	static void Click (string id) { Camera.main.SendMessage("Clicked", id); }

	[Fact]
	public void OptionTogglesAreSavedAndShown () {
		MenuScene.Build();
		Engine.Frame();
		Assert.Equal(0.5f, Offset("SoundFX").y);
		Assert.True(Marked("Buttons"));

		// MenuScene.Press returns whether the ClickSlide was hit; this clicks the "sound" button.
		Assert.True(MenuScene.Press(Object.FindObjectsOfType<ClickSlide>().First(b => b.id == "sound")));
		Assert.Equal(0, PlayerPrefs.GetInt("SoundFx"));
		Assert.Equal(0f, Offset("SoundFX").y);

		Click("music");
		Assert.Equal(0, PlayerPrefs.GetInt("Music"));
		Assert.False(GameObject.Find("Music").audio.isPlaying);
		Assert.Equal(0f, Offset("MusicFX").y);

		Click("auto");
		// Turning auto on also moves the Tilt offset to 0.5 on the x axis, and slow turns
		// SlowMotion off.
		Click("slow");
		Assert.Equal(1, PlayerPrefs.GetInt("Auto"));
		Assert.Equal(0.5f, Offset("Auto").y);
		Assert.Equal(0.5f, Offset("Tilt").x);
		Assert.Equal(0, PlayerPrefs.GetInt("SlowMotion"));
		Assert.Equal(0f, Offset("SlowMotion").y);

		Click("steering");
		Assert.Equal((int)PlayerControl.ControlMode.STEERING, PlayerPrefs.GetInt("ControlMethod"));
		Assert.True(Marked("Steering"));
		Assert.False(Marked("Buttons"));
	}

	[Fact]
	public void ModesOpenTheGarageUntilACarIsSelected () {
		MenuScene.Build();
		Engine.Frame();
		Click("arcade");
		Click("story");
		Click("practice");
		// With no SelectedCar saved, every mode goes to Profile and no level is loaded.
		Assert.Equal(new[] { "Profile", "Profile", "Profile" }, Engine.ScenesRequested);
		Assert.Null(Manager.currentLevel);
	}

	[Fact]
	public void ModesLoadTheirLevelWithASelectedCar () {
		PlayerPrefs.SetInt("SelectedCar", 2);
		MenuScene.Build();
		Engine.Frame();
		Click("arcade");
		Assert.Equal(Level.GameModes.ARCADE, Manager.currentLevel.gameMode);
		Click("practice");
		Assert.Equal(Level.GameModes.PRACTICE, Manager.currentLevel.gameMode);
		Click("story");
		// Arcade and practice load a level and request Day then Game, while story only opens the
		// Levels screen.
		Assert.Equal(new[] { "Day", "Game", "Day", "Game", "Levels" }, Engine.ScenesRequested);
	}

	[Fact]
	public void ToOptionsOpensTheOptionsScreenOnce () {
		Statics.toOptions = true;
		MenuScene.Build();
		Engine.Frames(60);
		// The camera settles near x = 6 on the options screen, and the flag is cleared so this
		// happens only once.
		Assert.InRange(Camera.main.transform.position.x, 5.8f, 6f);
		Assert.False(Statics.toOptions);

		Input.SetKey(KeyCode.Escape, true);
		Engine.Frames(60);
		// Escape brings the camera back to x = 0 with the full-screen ad hidden.
		Assert.InRange(Camera.main.transform.position.x, -0.1f, 0.1f);
		Assert.False(GameObject.Find("FullScreenAd").transform.FindChild("Ad").gameObject.activeSelf);
	}
}

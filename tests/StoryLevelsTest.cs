/*
 * Drives the Levels screen through "Clicked" messages and Escape. Its constructor builds the
 * objects the screen finds by name: a pack tile with Name and Download children, the Next button,
 * and ten level slots, each with No and Stars children. Open adds Levels to an inactive camera,
 * sets its sounds and next button, then activates it and runs one frame. The tests cycle the
 * packs, show locked and download tiles, list a pack's levels from PlayerPrefs progress and start
 * one.
 */
using UnityEngine;
using Xunit;

public class StoryLevelsTest {
	readonly Transform scene, pack, container;
	readonly GameObject next;
	AudioSource reject;

	public StoryLevelsTest () {
		Engine.Reset();
		Statics.soundfx = true;
		Manager.currentLevel = null;
		scene = new GameObject("Scene").transform;
		Scenes.Child(scene, "Home");
		new GameObject("BackOwn");
		new GameObject("Loading");
		next = new GameObject("Next");
		next.SetActive(false);
		pack = Scenes.Child(scene, "Pack", typeof(Renderer), typeof(Animator), typeof(AnimationEventHandler)).transform;
		Scenes.Child(pack, "Name", typeof(TextMesh));
		Scenes.Child(pack, "Download").SetActive(false);
		pack.gameObject.SetActive(false);
		GameObject levels = Scenes.Child(scene, "Levels");
		container = Scenes.Child(levels.transform, "Container", typeof(Animator)).transform;
		// Ten slots are built; how many the screen shows depends on the opened pack.
		for (int i = 1; i <= 10; i++) {
			Transform slot = Scenes.Child(container, "Level" + i, typeof(Renderer), typeof(ClickSlide)).transform;
			Scenes.Child(slot, "No");
			Scenes.Child(slot, "Stars", typeof(Renderer));
		}
		levels.SetActive(false);
	}

	void Open () {
		GameObject cam = new GameObject("Main Camera", typeof(Camera), typeof(AudioSource)) { tag = "MainCamera" };
		// The camera is kept inactive until wooshSound, rejectSound and nextButton are set, so
		// Levels wakes with them assigned.
		cam.SetActive(false);
		Levels screen = cam.AddComponent<Levels>();
		screen.wooshSound = cam.audio;
		screen.rejectSound = reject = Scenes.Child(cam.transform, "Reject", typeof(AudioSource)).audio;
		screen.nextButton = next;
		cam.SetActive(true);
		Engine.Frame();
	}

	static void Click (string id) { Camera.main.SendMessage("Clicked", id); }
	string PackName { get { return pack.FindChild("Name").GetComponent<TextMesh>().text; } }
	Transform Slot (int i) { return container.FindChild("Level" + i); }

	/// <summary>
	/// Next only starts the out animation. PackOut is sent directly, as the end of that animation
	/// would send it, and that switches the shown pack.
	/// </summary>
	void NextPack () {
		Click("next");
		Assert.True(pack.GetComponent<Animator>().GetBool("out"));
		pack.SendMessage("PackOut");
	}

	[Fact]
	public void PacksCycleLockedOpenAndTheDownloadTile () {
		Open();
		Assert.Equal("Downtown", PackName);
		Assert.True(next.activeSelf);

		NextPack();
		Assert.Equal("Harbour", PackName);
		// A locked pack shows at offset (0.5, 0.3), against (0, 0.3) for an open one, and clicking
		// it plays the reject sound without opening the level list.
		Assert.Equal(new Vector2(0.5f, 0.3f), pack.renderer.material.mainTextureOffset);
		Click("pack");
		Assert.True(reject.isPlaying);
		Assert.False(container.gameObject.activeInHierarchy);

		NextPack();
		Assert.Equal("More Packs", PackName);
		Assert.False(pack.renderer.enabled);
		// The third tile hides the pack picture and shows Download; clicking it opens one URL.
		Assert.True(pack.FindChild("Download").gameObject.activeSelf);
		Click("pack");
		Assert.Equal(new[] { "market://search?q=pub:Mivalix" }, Engine.UrlsOpened);

		// Next wraps from the last tile back to the first.
		NextPack();
		Assert.Equal("Downtown", PackName);
		Assert.True(pack.renderer.enabled);
		Assert.Equal(new Vector2(0, 0.3f), pack.renderer.material.mainTextureOffset);

		Input.SetKey(KeyCode.Escape, true);
		Engine.Frame();
		// Escape on the pack view requests the Menu scene.
		Assert.Equal(new[] { "Menu" }, Engine.ScenesRequested);
	}

	[Fact]
	public void AnOpenPackListsItsLevelsAndStartsOne () {
		PlayerPrefs.SetInt("MaxGroupReached", 2);
		PlayerPrefs.SetInt("Stars_1_2_1", 3);
		Open();
		// With MaxGroupReached at 2, the screen opens on Harbour, the second pack.
		Assert.Equal("Harbour", PackName);
		Click("pack");
		Assert.False(next.activeSelf);
		Assert.True(container.GetComponent<Animator>().GetBool("in"));
		Assert.True(Slot(3).gameObject.activeSelf);
		Assert.False(Slot(4).gameObject.activeSelf);
		// Three saved stars show as offset (0.9, 0) on level 1's Stars.
		Assert.Equal(new Vector2(0.9f, 0), Slot(1).FindChild("Stars").renderer.material.mainTextureOffset);
		Assert.Equal("level2", Slot(2).GetComponent<ClickSlide>().id);
		Assert.True(Slot(2).FindChild("No").gameObject.activeSelf);
		// Level 2 is playable as "level2", while level 3 is locked with the id "error" and offset
		// (0.3, 0).
		Assert.Equal("error", Slot(3).GetComponent<ClickSlide>().id);
		Assert.Equal(new Vector2(0.3f, 0), Slot(3).renderer.material.mainTextureOffset);
		Click("error");
		Assert.True(reject.isPlaying);

		Input.SetKey(KeyCode.Escape, true);
		Engine.Frame();
		Assert.True(next.activeSelf);
		Assert.True(container.GetComponent<Animator>().GetBool("out"));
		// Escape inside a pack goes back to the pack view, shows Next again and requests no scene.
		Assert.Empty(Engine.ScenesRequested);

		Click("level2");
		Assert.Equal("Team Play", Manager.currentLevel.levelName);
		// Starting level 2 loads "Team Play" and requests Day then Game.
		Assert.Equal(new[] { "Day", "Game" }, Engine.ScenesRequested);
	}
}

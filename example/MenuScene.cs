using UnityEngine;

/// <summary>
/// The engine's part for the main menu: builds the objects Menu looks up, by the names it uses, with
/// one ClickSlide button for each id Menu handles, and presses a button as the engine does.
/// </summary>
public static class MenuScene {
	public static readonly string[] ids = { "profile", "arcade", "story", "practice", "options", "home", "sound", "music",
		"auto", "slow", "buttons", "steering", "tilt", "close" };

	public static Menu Build () {
		GameObject music = new GameObject("Music", typeof(AudioSource)) { tag = "Music" };
		foreach (string name in new[] { "LogoBig", "SettingsIcon", "BasketBallBig", "MenuItems", "CarJump", "Options", "OpBack" })
			new GameObject(name);
		foreach (string name in new[] { "SoundFX", "MusicFX", "Auto", "SlowMotion", "Buttons", "Steering", "Tilt" })
			new GameObject("Mark").transform.parent = new GameObject(name, typeof(Renderer)).transform;
		new GameObject("Ad").transform.parent = new GameObject("FullScreenAd").transform;
		foreach (string id in ids)
			new GameObject(id + " button", typeof(ClickSlide)).GetComponent<ClickSlide>().id = id;

		GameObject cam = new GameObject("Main Camera", typeof(Camera), typeof(AudioSource)) { tag = "MainCamera" };
		cam.SetActive(false);
		Menu menu = cam.AddComponent<Menu>();
		menu.mainCam = cam.transform;
		menu.music = music;
		menu.wooshSound = cam.GetComponent<AudioSource>();
		cam.SetActive(true);
		return menu;
	}

	/// <summary>Mouse button down with the pointer over the button, then frames until it reports the click.</summary>
	public static bool Press (ClickSlide button) {
		Input.SetMouseButton(0, true);
		button.SendMessage("OnMouseOver");
		Input.SetMouseButton(0, false);
		ClickLog log = Camera.main.GetComponent<ClickLog>() ?? Camera.main.gameObject.AddComponent<ClickLog>();
		log.last = null;
		for (int i = 0; i < 300 && log.last == null; i++) Engine.Frame();
		return log.last == button.id;
	}
}

/// <summary>Hears the clicks that buttons report to the main camera.</summary>
public class ClickLog : MonoBehaviour {
	public string last;
	void Clicked (string id) { last = id; }
}

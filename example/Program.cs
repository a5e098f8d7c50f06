using System.Linq;
using UnityEngine;

/// <summary>
/// Starts the game at its first screen, the main menu, playing the engine's part, then presses the
/// buttons named on standard input (one id a line) and prints what each press changed.
/// </summary>
static class Program {
	static readonly string[] options = { "SoundFx", "Music", "Auto", "SlowMotion", "ControlMethod" };

	static void Main () {
		MenuScene.Build();
		Engine.Frames(5);
		string id;
		while ((id = System.Console.ReadLine()) != null) {
			id = id.Trim();
			ClickSlide button = Object.FindObjectsOfType<ClickSlide>().FirstOrDefault(b => b.id == id);
			if (button == null) {
				System.Console.WriteLine(id + ": no such button");
				continue;
			}
			string[] before = options.Select(o => PlayerPrefs.HasKey(o) ? PlayerPrefs.GetInt(o).ToString() : "-").ToArray();
			int scenes = Engine.ScenesRequested.Count;
			Level level = Manager.currentLevel;
			MenuScene.Press(button);
			System.Console.WriteLine(id + ":");
			for (int i = 0; i < options.Length; i++)
				if (PlayerPrefs.HasKey(options[i]) && PlayerPrefs.GetInt(options[i]).ToString() != before[i])
					System.Console.WriteLine("  " + options[i] + " = " + PlayerPrefs.GetInt(options[i]));
			foreach (string scene in Engine.ScenesRequested.Skip(scenes))
				System.Console.WriteLine("  scene asked: " + scene);
			if (Manager.currentLevel != level)
				System.Console.WriteLine("  level loaded: " + Manager.currentLevel.levelName + " (" + Manager.currentLevel.gameMode + ")");
			if (!Object.FindObjectOfType<Menu>()) {
				Engine.Frames(5);
				System.Console.WriteLine("  (the menu is shown again)");
				MenuScene.Build();
				Engine.Frames(5);
			}
		}
	}
}

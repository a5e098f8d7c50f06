/*
 * Plays whole matches through the Scenes harness: each test builds the Game scene for a level,
 * presses keys or sends messages, steps frames with Engine.Frames, and then reads Manager,
 * Inventory, UI text and PlayerPrefs. The constructor fixes Random.seed so that rival moves and
 * random picks repeat across runs, which keeps frame counts and asserted pick sets stable. The
 * tests cover scoring by baskets, winning and losing on the clock, target rules, arcade objective
 * chaining, ball picks, pause, camera modes and slow motion.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MatchTest {
	Manager manager;

	public MatchTest () {
		Engine.Reset();
		Statics.soundfx = true;
		Random.seed = 7;
	}

	void Start (string data, int group, int level) { manager = Scenes.Play(data, group, level); }

	Transform Popup (string name) { return manager.UI.FindChild("Popup").FindChild(name); }
	string Message { get { return Popup("Finish").FindChild("Message").GetComponent<TextMesh>().text; } }
	Inventory Player (int i) { return manager.allPlayers[i].GetComponent<Inventory>(); }

	/// <summary>
	/// Catch puts the first loose ball in the car's basket. The first LeftControl press does not
	/// throw it; after 200 frames the Shoot button shows and a second press throws. The thrown ball
	/// is then fed through the goal's checkers in a fixed order.
	/// </summary>
	void CatchAndScore (Transform car) {
		Transform ball = GameObject.Find("Balls").transform.GetChild(0);
		Scenes.Catch(car);
		Assert.True(car.GetComponent<CarScript>().hasBall);
		// Unity's overloaded bool is false for a destroyed object, so this shows that catching
		// removed the loose ball.
		Assert.False(ball);
		Application.platform = RuntimePlatform.WindowsEditor;
		Scenes.Press(KeyCode.LeftControl);
		Assert.True(car.GetComponent<CarScript>().hasBall);
		Engine.Frames(200);
		Assert.True(manager.buttons.FindChild("Shoot").gameObject.activeSelf);
		Scenes.Press(KeyCode.LeftControl);
		Assert.False(car.GetComponent<CarScript>().hasBall);
		BallInfo thrown = Object.FindObjectsOfType<BallInfo>().Single(b => b.shooter);
		Transform goal = GameObject.FindGameObjectWithTag("Target").transform;
		// The same order sequence is replayed for every throw. In the story test the first throw
		// scores 2 and the second brings the total to 5.
		foreach (int order in new[] { 2, 3, 1, 2, 3 })
			thrown.SendMessage("OnTriggerEnter", goal.GetChild(order - 1).collider);
	}

	[Fact]
	public void AStoryLevelIsWonByBaskets () {
		Start("Data/Story", 1, 1);
		Assert.False(Popup("Header").parent.gameObject.activeSelf);
		Assert.True(GameObject.Find("Balls").transform.GetChild(0).gameObject.activeSelf);
		// 90 frames take the two-minute clock to 01:59.
		Engine.Frames(90);
		Assert.Equal("01:59", manager.timeText.text);

		Transform hero = manager.allPlayers[0];
		CatchAndScore(hero);
		Assert.Equal(2, Player(0).score);
		Assert.Equal("2", manager.UI.FindChild("Left").FindChild("1").FindChild("Score").GetComponent<TextMesh>().text);
		// A single floating "+2" text is spawned for the basket.
		Assert.Equal("+2", Object.FindObjectsOfType<RaiseFadeText>().Single().text);

		hero.position = new Vector3(0, 0, -40);
		Engine.Frames(70);
		CatchAndScore(hero);
		Assert.Equal(5, Player(0).score);
		Assert.Equal("Level Succeeded", Message);
		Assert.True(PlayerPrefs.GetInt("MyCredits") >= 50);
		// Stars are credits / 50 - 1, so 150 credits would give 2 stars and 100 credits 1.
		Assert.Equal(PlayerPrefs.GetInt("MyCredits") / 50 - 1, PlayerPrefs.GetInt("Stars_1_1_1"));
		Assert.Equal(2, PlayerPrefs.GetInt("MaxLevelReached1"));
		Engine.Frames(130);
		Assert.True(Popup("Finish").gameObject.activeInHierarchy);

		Camera.main.SendMessage("Clicked", "start");
		// After a win, start moves on to the next level, whose name and "Dawn" scene come from the
		// data file.
		Assert.Equal("Skittle Alley", Manager.currentLevel.levelName);
		Assert.Equal(new[] { "Dawn", "Game" }, Engine.ScenesRequested);
	}

	[Fact]
	public void ALevelIsLostWhenTheClockRunsOut () {
		Start("Data/Story", 1, 1);
		// Enough frames pass for the clock to reach 00:00, which ends the level as failed with no
		// coins.
		Engine.Frames(122, 1);
		Assert.Equal("00:00", manager.timeText.text);
		Assert.Equal("Level Failed", Message);
		Assert.Equal("0", Popup("Finish").FindChild("Coins").GetComponent<TextMesh>().text);
		Assert.Equal(0, PlayerPrefs.GetInt("MyCredits"));
		Assert.False(Popup("Start").gameObject.activeSelf);

		Camera.main.SendMessage("Clicked", "start");
		// After a loss, start replays the same level in its "Day" scene.
		Assert.Equal("First Shot", Manager.currentLevel.levelName);
		Assert.Equal(new[] { "Day", "Game" }, Engine.ScenesRequested);
	}

	/// <summary>
	/// Each row is a comma list of TYPE:value targets (value 0 when absent), the scores of players
	/// 0 to 2, and the expected message. Hero 3 against rival 1 meets DIFF:2 while 0 against 2
	/// fails; with TEAM, scores of 2 and 3 succeed on SCORE:5 although neither reaches 5 alone;
	/// IGNORE leaves the message empty.
	/// </summary>
	[Theory]
	[InlineData("DIFF:2", 3, 0, 1, "Level Succeeded")]
	[InlineData("DIFF:2", 0, 0, 2, "Level Failed")]
	[InlineData("SCORE:5,COMPDIFF:1", 1, 0, 2, "Level Failed")]
	[InlineData("TEAM,SCORE:5", 2, 3, 4, "Level Succeeded")]
	[InlineData("DIFF:2,IGNORE", 0, 0, 2, "")]
	[InlineData("MAX:3", 0, 0, 4, "Level Failed")]
	[InlineData("DROP:-2", 0, 0, 0, "Level Failed")]
	public void TargetRules (string targets, int hero, int teammate, int rival, string outcome) {
		// Group 2, level 2 has at least three players, which Player(2) needs.
		Start("Data/Story", 2, 2);
		manager.Continue();
		// The targets are replaced after the start, so CheckTargetCompletion judges whatever
		// targets the current level holds when it runs.
		Manager.currentLevel.targets = targets.Split(',').Select(t => new TargetInfo {
			type = (TargetInfo.GameTargets)System.Enum.Parse(typeof(TargetInfo.GameTargets), t.Split(':')[0]),
			target = t.Contains(":") ? int.Parse(t.Split(':')[1]) : 0 }).ToArray();
		Player(0).score = hero;
		Player(1).score = teammate;
		Player(2).score = rival;
		manager.CheckTargetCompletion();
		Assert.Equal(outcome, Message);
	}

	[Fact]
	public void ArcadeObjectivesFollowEachOtherUntilTheClockRunsOut () {
		Start("Data/Arcade", 1, 1);
		Engine.Frames(150);
		Level first = Manager.currentLevel;
		// Group 1 was loaded, yet the running objective belongs to group 2, so arcade play has
		// replaced the loaded level within these frames.
		Assert.Equal(2, first.groupNo);
		Assert.True(manager.UI.FindChild("Objective").gameObject.activeSelf);
		Assert.False(manager.gameOver);

		Player(0).score = Player(0).drops = Player(0).hits = 2;
		manager.CheckTargetCompletion();
		// Meeting an objective sets the clock to 180.
		Assert.Equal(180, manager.gameTime);
		Engine.Frames(150);
		// The total shows the first objective's golds plus 10, formatted with N0; for example, 40
		// golds gives "50".
		Assert.Equal((first.golds + 10).ToString("N0"), manager.totalScoreText.text);
		Assert.NotEqual(first.levelNo, Manager.currentLevel.levelNo);
		Assert.Equal(0, Player(0).score);
		// Objectives change in place, without requesting a new scene.
		Assert.Empty(Engine.ScenesRequested);

		// Picks by weight reach every objective, the last entry too.
		var picked = new System.Collections.Generic.HashSet<int> { first.levelNo, Manager.currentLevel.levelNo };
		for (int i = 0; i < 12; i++) {
			Player(0).score = Player(0).drops = Player(0).hits = 2;
			manager.CheckTargetCompletion();
			Engine.Frames(130);
			picked.Add(Manager.currentLevel.levelNo);
		}
		Assert.Equal(4, picked.Count);

		// Once the clock runs out, arcade play ends as succeeded.
		Engine.Frames(200, 1);
		Assert.True(manager.gameOver);
		Assert.Equal("Level Succeeded", Message);
	}

	[Fact]
	public void BallPicksReachEveryBall () {
		Start("Data/Story", 1, 3);
		// Twenty picks yield exactly two distinct balls for group 1, level 3.
		Assert.Equal(2, Enumerable.Range(0, 20).Select(i => manager.GetRandomBall()).Distinct().Count());
	}

	[Fact]
	public void PauseCameraSlowMotionAndTheSceneButtons () {
		PlayerPrefs.SetInt("SlowMotion", 1);
		Start("Data/Story", 1, 1);
		Engine.Frame();
		// Escape is held for 60 frames to toggle pause, which drops timeScale to about zero. The
		// second hold resumes play.
		Input.SetKey(KeyCode.Escape, true);
		Engine.Frames(60);
		Input.SetKey(KeyCode.Escape, false);
		Assert.True(Popup("Header").parent.gameObject.activeSelf);
		Assert.InRange(Time.timeScale, 0, 0.01f);
		Input.SetKey(KeyCode.Escape, true);
		Engine.Frames(60);
		Input.SetKey(KeyCode.Escape, false);
		Assert.InRange(Time.timeScale, 0.99f, 1);

		Application.platform = RuntimePlatform.WindowsEditor;
		// Each C press steps CameraMode through 1, 2 and back to 0.
		foreach (int mode in new[] { 1, 2, 0 }) {
			Scenes.Press(KeyCode.C);
			Assert.Equal(mode, PlayerPrefs.GetInt("CameraMode"));
		}

		Engine.Frames(480);
		Transform hero = manager.allPlayers[0];
		// With SlowMotion on, the hero is set in the air and driven toward the goal, which brings
		// timeScale between 0.3 and 0.6.
		hero.position = new Vector3(0, 10, -20);
		hero.rigidbody.velocity = new Vector3(0, 0, 20);
		Engine.Frames(20);
		Assert.InRange(Time.timeScale, 0.3f, 0.6f);

		Camera.main.SendMessage("Clicked", "restart");
		Camera.main.SendMessage("Clicked", "options");
		// Restart requests Day and Game again. Options requests Menu and sets Statics.toOptions,
		// which the menu reads to open its options screen.
		Assert.Equal(new[] { "Day", "Game", "Menu" }, Engine.ScenesRequested);
		Assert.True(Statics.toOptions);
	}
}

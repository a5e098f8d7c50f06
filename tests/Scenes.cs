/*
 * Builds the objects that the game scripts look up by name, tag and layer, and collects the
 * messages Level sends. Play chains the steps a test needs: Load reads a level through a
 * short-lived Receiver, Game registers the car prefabs, sets Manager.currentLevel and builds the
 * scene around an inactive Manager, then one frame passes before the popup's start is clicked.
 * Because Manager.currentLevel and the Engine's prefab registry are shared, Game must run after
 * Engine.Reset and before any frames. The helpers Press, Catch and WithCommaDecimals wrap single
 * input, trigger and culture steps.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>Hears what Level sends.</summary>
public class Receiver : MonoBehaviour {
	/// <summary>
	/// Holds the last level loaded.
	/// </summary>
	public Level level;
	/// <summary>
	/// Each of the three list callbacks overwrites this, so it holds whichever list arrived last.
	/// </summary>
	public ArrayList list;
	/// <summary>
	/// These methods are reached by message name, so their names must match what Level sends.
	/// </summary>
	void LevelLoaded (Level loaded) { level = loaded; }
	void GroupsReceived (ArrayList groups) { list = groups; }
	void LevelsReceived (ArrayList levels) { list = levels; }
	void LevelWeightsReceived (ArrayList weights) { list = weights; }
}

/// <summary>
/// The engine assets the scripts look up, built plainly by the names, tags and layers they use:
/// the car prefabs and the "Game" scene.
/// </summary>
public static class Scenes {
	/// <summary>
	/// With a null parent the object stays at the root of the scene, as WeaponsTest uses it.
	/// </summary>
	public static GameObject Child (Transform parent, string name, params Type[] components) {
		GameObject go = new GameObject(name, components);
		go.transform.parent = parent;
		return go;
	}

	static GameObject Control (Transform parent, string name, string tag, Vector3 position, params Type[] components) {
		// Every control gets a BoxCollider, its tag and layer 14, and a position relative to its
		// parent.
		GameObject go = Child(parent, name, components.Concat(new[] { typeof(BoxCollider) }).ToArray());
		go.tag = tag;
		go.layer = 14;
		go.transform.localPosition = position;
		return go;
	}

	public static Level Load (string data, int group, int level) {
		Receiver receiver = new GameObject("Loader", typeof(Receiver)).GetComponent<Receiver>();
		// The pack argument is fixed at 1, and the level is read from the Receiver after its
		// callback has run.
		Level.LoadLevel(receiver, data, 1, group, level);
		UnityEngine.Object.Destroy(receiver.gameObject);
		return receiver.level;
	}

	/// <summary>Runs a step under a culture that writes decimals with a comma, as some devices do.</summary>
	public static void WithCommaDecimals (Action step) {
		// The current culture is saved and restored in finally, so a failing step does not leave
		// the comma culture set for later tests.
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
		comma.NumberFormat.NumberDecimalSeparator = ",";
		// The group separator becomes "." so that a culture-sensitive parse treats "2.5" as a
		// grouping rather than rejecting it.
		comma.NumberFormat.NumberGroupSeparator = ".";
		CultureInfo.CurrentCulture = comma;
		try { step(); }
		finally { CultureInfo.CurrentCulture = culture; }
	}

	/// <summary>A key held for one frame.</summary>
	public static void Press (KeyCode key) {
		// The key is down for exactly one frame, so scripts that read it in Update see a single
		// press.
		Input.SetKey(key, true);
		Engine.Frame();
		Input.SetKey(key, false);
	}

	/// <summary>A ball, the first unless another is named, entering a car's basket trigger, then a frame.</summary>
	public static void Catch (Transform car, int ball = 0) {
		// The ball index picks a child of Balls, so it must be below the number of loose balls
		// left.
		car.FindChild("Basket").SendMessage("OnTriggerEnter", GameObject.Find("Balls").transform.GetChild(ball).collider);
		Engine.Frame();
	}

	/// <summary>The "Game" scene for a level, started as the popup's start button does.</summary>
	public static Manager Play (string data, int group, int level) {
		Manager manager = Game(Load(data, group, level));
		// One frame lets Manager start and show its popup before start is clicked to begin the
		// match.
		Engine.Frame();
		Camera.main.SendMessage("Clicked", "start");
		return manager;
	}

	/// <summary>A car prefab with the parts CarScript, Basket and Profile use, registered as CARS/Car1 to Car16.</summary>
	public static void Cars () {
		// Sixteen identical prefabs are registered so that any saved SelectedCar from 1 to 16
		// resolves.
		for (int id = 1; id <= 16; id++) {
			GameObject car = new GameObject("Car", typeof(Rigidbody), typeof(AudioSource), typeof(Inventory));
			Transform t = car.transform;
			Child(t, "Model", typeof(Renderer));
			Child(t, "Shadow", typeof(Renderer), typeof(DropShadow));
			GameObject basket = Child(t, "Basket", typeof(SphereCollider), typeof(Basket));
			basket.collider.isTrigger = true;
			basket.transform.localPosition = new Vector3(0, 1.5f, 0);
			GameObject hoop = Child(basket.transform, "Hoop", typeof(Renderer));
			Child(hoop.transform, "Ball").SetActive(false);
			Child(t, "Direction").SetActive(false);
			Child(t, "MissileHole").transform.localPosition = new Vector3(0, 1, 1);
			// The body collider sits under Colliders, which is where tests take it from with
			// GetChild(0) for mine, missile and trigger hits.
			Child(Child(t, "Colliders").transform, "Body", typeof(BoxCollider)).layer = 11;
			Child(t, "Name", typeof(TextMesh));
			CarScript script = car.AddComponent<CarScript>();
			WheelCollider[] wheels = new WheelCollider[4];
			for (int i = 0; i < 4; i++) {
				GameObject wheel = Child(t, "Wheel" + i, typeof(WheelCollider));
				// Even i gives x = -1 and i < 2 gives z = 1.5, so wheels 0 to 3 are front left,
				// front right, rear left and rear right, matching the fields assigned below.
				wheel.transform.localPosition = new Vector3(i % 2 == 0 ? -1 : 1, 0.5f, i < 2 ? 1.5f : -1.5f);
				Child(wheel.transform, "Hub");
				wheels[i] = wheel.GetComponent<WheelCollider>();
			}
			script.FrontLeftWheel = wheels[0];
			script.FrontRightWheel = wheels[1];
			script.RearLeftWheel = wheels[2];
			script.RearRightWheel = wheels[3];
			script.motorSound = car.audio;
			script.brakeSound = Child(t, "Brake", typeof(AudioSource)).audio;
			script.skidMark = Engine.Prefab(new GameObject("Skid"));
			script.basketEffect = Engine.Prefab(new GameObject("BasketEffect"));
			// The car is registered under its resource path, for example "CARS/Car3".
			Engine.Prefab(car, "CARS/Car" + id);
		}
	}

	static GameObject Prefab (string name, params Type[] components) {
		return Engine.Prefab(new GameObject(name, components));
	}

	static TextMesh Text (Transform parent, string name) { return Child(parent, name, typeof(TextMesh)).GetComponent<TextMesh>(); }

	/// <summary>The "Game" scene for a level, with Manager awake on it and the cars registered.</summary>
	public static Manager Game (Level level) {
		Cars();
		// The level is set before Manager is activated at the end of this method, so Manager sees
		// it when it wakes.
		Manager.currentLevel = level;
		new GameObject("FakeLight").transform.rotation = Quaternion.Euler(50, 30, 0);
		new GameObject("BallZero") { tag = "BallZero" }.transform.position = new Vector3(0, 2, -10);
		Transform slots = new GameObject("Slots") { tag = "Slot" }.transform;
		// The four slots sit at x = -12, -4, 4 and 12, at z = -20.
		for (int i = 0; i < 4; i++) Child(slots, "Slot" + i).transform.position = new Vector3(i * 8 - 12, 0, -20);
		GameObject area = new GameObject("ShootingArea") { tag = "ShootingArea" };
		area.transform.position = new Vector3(0, 0, -5);
		area.transform.localScale = new Vector3(4, 1, 4);
		Transform goal = new GameObject("Target") { tag = "Target" }.transform;
		goal.position = new Vector3(0, 8, -10);
		// The checkers carry orders 1 to 3, which CatchAndScore addresses as GetChild(order - 1).
		for (int i = 1; i <= 3; i++) {
			GameObject check = Child(goal, "Check" + i, typeof(SphereCollider), typeof(BasketChecker));
			check.tag = "Basket";
			check.GetComponent<BasketChecker>().order = i;
		}
		// These containers are found by exact name when spawned objects are parented.
		foreach (string name in new[] { "Balls", "Cars", "Skittles", "Pedesterians", "Shadows", "Skids" }) new GameObject(name);
		// The ground is centred at z = -15 with depth 70, so it spans z from -50 to 20, which a
		// respawn test relies on.
		GameObject ground = new GameObject("Ground", typeof(BoxCollider)) { layer = 8 };
		ground.transform.position = new Vector3(0, -0.5f, -15);
		ground.transform.localScale = new Vector3(90, 1, 70);
		Child(new GameObject("Environment").transform, "Scene", typeof(Renderer)).renderer.materials =
			Enumerable.Range(0, 20).Select(i => new Material((Shader)null)).ToArray();

		GameObject gui = new GameObject("GUICam", typeof(Camera)) { tag = "GUICam" };
		gui.camera.orthographic = true;
		gui.transform.position = new Vector3(0, 100, 0);
		Transform set = Child(Child(gui.transform, "PedalSet").transform, "ButtonSet").transform;
		Transform arrows = Child(set, "Arrows").transform;
		// Arrows and Steer start inactive, like Finish, Popup, the four score rows and Objective
		// below.
		arrows.gameObject.SetActive(false);
		Transform steer = Control(set, "Steer", "CSteer", new Vector3(-3, 0, 5)).transform;
		steer.gameObject.SetActive(false);
		Transform buttons = Child(set, "Buttons").transform;

		GameObject cam = new GameObject("Main Camera", typeof(Camera), typeof(SmoothFollow), typeof(Game)) { tag = "MainCamera" };
		Transform ui = new GameObject("UI").transform;
		Transform popup = Child(ui, "Popup").transform;
		foreach (string name in new[] { "Header", "LevelName", "Objective", "Label" }) Text(popup, name);
		Child(popup, "Start");
		Transform finish = Child(popup, "Finish").transform;
		foreach (string name in new[] { "Duration", "Coins", "Message" }) Text(finish, name);
		for (int i = 1; i <= 3; i++) Child(Child(finish, "StarGrey" + i).transform, "Star");
		finish.gameObject.SetActive(false);
		popup.gameObject.SetActive(false);
		Child(ui, "Time");
		Transform left = Child(ui, "Left").transform;
		for (int i = 1; i <= 4; i++) {
			Text(Child(left, i.ToString(), typeof(Renderer)).transform, "Score");
			left.GetChild(i - 1).gameObject.SetActive(false);
		}
		Transform right = Child(ui, "Right").transform;
		Text(Child(right, "Mine").transform, "Amount");
		Text(Child(right, "Missile").transform, "Amount");
		Transform objective = Child(ui, "Objective").transform;
		Text(objective, "Text");
		objective.gameObject.SetActive(false);

		GameObject go = new GameObject("Manager", typeof(AudioSource));
		// The Manager object stays inactive while its component and references are set, so Unity
		// wakes Manager only at SetActive(true), after every field is assigned.
		go.SetActive(false);
		Manager m = go.AddComponent<Manager>();
		m.gasPedal = Control(set, "Gas", "CGas", new Vector3(2, -3, 5)).transform;
		m.brakePedal = Control(set, "Brake", "CBrake", new Vector3(-2, -3, 5)).transform;
		m.handBrake = Control(set, "HandBrake", "CHBrake", new Vector3(0, -3, 5)).transform;
		m.steer = steer;
		m.left = Control(Child(arrows, "LeftHolder").transform, "Left", "CLeft", new Vector3(-3, -1, 5), typeof(Animation)).animation;
		m.right = Control(Child(arrows, "RightHolder").transform, "Right", "CRight", new Vector3(3, -1, 5), typeof(Animation)).animation;
		m.shoot = Control(buttons, "Shoot", "CShoot", new Vector3(3, 1, 5), typeof(Animation)).animation;
		m.mine = Control(buttons, "Mine", "CMine", new Vector3(3, 2, 5), typeof(Animation)).animation;
		m.missile = Control(buttons, "Missile", "CMissile", new Vector3(3, 3, 5), typeof(Animation)).animation;
		m.menuButtonTransform = Control(set, "Menu", "CMenu", new Vector3(-3, 3, 5), typeof(Renderer)).transform;
		m.cameraButtonTransform = Control(set, "Camera", "CCamera", new Vector3(-2, 3, 5), typeof(Renderer)).transform;
		// A single AudioSource serves all three sounds.
		m.golds = m.blops = m.fails = go.audio;
		m.ballPrefab = Prefab("Ball", typeof(Rigidbody), typeof(SphereCollider), typeof(BallInfo));
		m.ballPrefab.tag = "Ball";
		m.minePrefab = Prefab("Mine", typeof(SphereCollider), typeof(Mine));
		Child(m.minePrefab.transform, "Halo");
		Child(m.minePrefab.transform, "Indicator", typeof(Renderer));
		m.minePrefab.GetComponent<Mine>().explodeFab = Prefab("Blast");
		m.skittlePrefab = Prefab("Skittle", typeof(BoxCollider), typeof(MeshCollider), typeof(AudioSource), typeof(ActivateIn));
		m.skittlePrefab.tag = "Skittle";
		m.skittlePrefab.GetComponent<ActivateIn>().halo = Child(m.skittlePrefab.transform, "Halo", typeof(Light)).GetComponent<Light>();
		m.pedestrianPrefab = Prefab("Pedestrian", typeof(Animation), typeof(AudioSource), typeof(ActivateIn));
		Child(m.pedestrianPrefab.transform, "Audience", typeof(Renderer));
		Child(m.pedestrianPrefab.transform, "Body", typeof(BoxCollider)).tag = "Pedestrian";
		m.pedestrianPrefab.GetComponent<ActivateIn>().halo = Child(m.pedestrianPrefab.transform, "Halo", typeof(Light)).GetComponent<Light>();
		m.explosionPrefab = Prefab("Explosion");
		m.missilePrefab = Prefab("Missile", typeof(Rigidbody), typeof(Missile));
		Child(m.missilePrefab.transform, "Flame");
		m.vacuumEffect = Prefab("Vacuum");
		m.counterPrefab = Prefab("Counter", typeof(TextMesh), typeof(RaiseFadeText));
		m.camFollowScript = cam.GetComponent<SmoothFollow>();
		m.UI = ui;
		m.buttons = buttons;
		m.guiCam = gui.camera;
		m.gameCam = cam.camera;
		m.TreeShaders = new[] { new Shader(), new Shader() };
		m.timeText = Text(ui, "Clock");
		m.objTimeText = Text(ui, "ObjectiveClock");
		m.totalScoreText = Text(ui, "TotalScore");
		m.rain = new GameObject("Rain");
		m.snow = new GameObject("Snow");
		go.SetActive(true);
		return m;
	}
}

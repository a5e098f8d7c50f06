/*
 * Builds single objects that each carry one effect or layout script, runs frames and checks the
 * resulting positions, scales, colours, animations, sounds and object lifetimes. The constructor
 * turns sound on and seeds Random, so random frames and shake times repeat from run to run. Add is
 * used wherever a script reads its fields when it wakes.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class EffectsTest {
	public EffectsTest () {
		Engine.Reset();
		Statics.soundfx = true;
		Random.seed = 7;
	}

	// A scene sets a script's fields before its object wakes.
	static T Add<T> (GameObject go, System.Action<T> set) where T : Component {
		// The object stays inactive while the component is added and set, so the values are in
		// place when it is enabled again.
		go.SetActive(false);
		T c = go.AddComponent<T>();
		set(c);
		go.SetActive(true);
		return c;
	}

	/// <summary>
	/// The object's own 2 by 1 scale is the aspect the kept side follows, and locatePosition and
	/// scale are percents of the camera's span; the cases below use align 0 for centre, 1 for left
	/// and top, and 2 for right and bottom.
	/// </summary>
	static Transform Locate (Transform cam, Vector2 at, Vector2 scale, bool byX, bool byY, int align) {
		GameObject go = Scenes.Child(cam, "Located");
		go.transform.localScale = new Vector3(2, 1, 1);
		return Add<LocateOnScreen>(go, l => {
			l.locatePosition = at; l.scale = scale; l.keepAspectByX = byX; l.keepAspectByY = byY; l.wideFactor = 2;
			l.hAlign = (LocateOnScreen.HorizontalAlign)align; l.vAlign = (LocateOnScreen.VerticalAlign)align;
		}).transform;
	}

	static void Near (float x, float y, Vector3 v) { Assert.True(Mathf.Abs(x - v.x) + Mathf.Abs(y - v.y) < 0.001f, x + ", " + y + ": " + v); }

	[Fact]
	public void LayoutFollowsTheScreen () {
		GameObject plain = new GameObject("Cam", typeof(Camera));
		plain.camera.orthographic = true;
		plain.camera.orthographicSize = 1;
		// No GUI camera yet: the first camera's 1.125 by 2 units, left and top.
		Transform first = Locate(plain.transform, new Vector2(-50, 50), new Vector2(20, 20), true, false, 1);
		// For x, -50% of 1.125 is -0.5625, and adding half of the 0.225 width for left alignment
		// gives -0.45; for y, 50% of 2 is 1, and taking away half of the 0.1125 height gives
		// 0.94375.
		Near(-0.45f, 0.94375f, first.localPosition);
		// The width is 20% of 1.125, which is 0.225, and the 2 by 1 aspect halves that for the
		// height.
		Near(0.225f, 0.1125f, first.localScale);

		// The GUI camera's 5.625 by 10 units: both kept fits by width when tall, right and bottom.
		Manager m = Scenes.Game(Scenes.Load("Data/Story", 1, 1));
		Transform both = Locate(m.guiCam.transform, new Vector2(50, -50), new Vector2(40, 40), true, true, 2);
		Transform free = Locate(m.guiCam.transform, new Vector2(10, -20), new Vector2(50, 10), false, false, 0);
		// The width is 40% of 5.625, which is 2.25, and the height is 1.125; x is 2.8125 less
		// 1.125, and y is -5 plus 0.5625.
		Near(1.6875f, -4.4375f, both.localPosition);
		Near(2.25f, 1.125f, both.localScale);
		// Neither kept: a share of each span.
		Near(0.5625f, -2, free.localPosition);
		// The positions are 10% of 5.625 and -20% of 10 with no alignment shift, and the scales
		// are 50% of 5.625 and 10% of 10.
		Near(2.8125f, 1, free.localScale);
		Engine.Frame();
		Screen.SetResolution(1920, 1080, true);
		Engine.Frame();
		// Wide: by height, twice as large.
		Near(8 / 9f, -1, both.localPosition);
		Near(16, 8, both.localScale);

		Transform box = new GameObject("Box").transform;
		GameObject label = Scenes.Child(box, "Label", typeof(Renderer), typeof(TextMesh));
		box.localScale = new Vector3(2, 1, 1);
		TextMesh text = label.GetComponent<TextMesh>();
		text.text = "one two three four";
		// On the next frame FitText rewraps the words into the lines asserted below.
		Add<FitText>(label, f => f.width = 4);
		Engine.Frame();
		Assert.Equal("one two\nthree\nfour", text.text);
		// The text is changed while the renderer is off, and it is refitted once the renderer is
		// on again.
		label.renderer.enabled = false;
		Engine.Frame();
		text.text = "a bb ccc dddd";
		label.renderer.enabled = true;
		Engine.Frame();
		Assert.Equal("a bb ccc\ndddd", text.text);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void EffectsRunOnTheirOwn () {
		Manager m = Scenes.Game(Scenes.Load("Data/Story", 1, 1));
		GameObject label = new GameObject("Label", typeof(Renderer), typeof(TextMesh), typeof(Animation));
		label.GetComponent<TextMesh>().color = Color.green;
		// TextMeshColor copies the mesh colour to the material as soon as it is added, before any
		// frame runs.
		label.AddComponent<TextMeshColor>();
		Assert.Equal(Color.green, label.renderer.material.color);
		label.GetComponent<TextMesh>().color = Color.red;
		label.AddComponent<SetTextColor>();
		Add<SetTextureOffset>(label, s => s.offset = new Vector2(0.5f, 0.25f));
		Add<SetRandomFrame>(label, s => s.animName = "Idle");
		Statics.soundfx = false;
		GameObject speaker = new GameObject("Speaker", typeof(AudioSource));
		Scenes.Child(speaker.transform, "Child", typeof(AudioSource));
		// Sound is off while SoundController is added and back on before the frame, yet the
		// sources are gone, so the setting that counts is the one in force when it is added.
		speaker.AddComponent<SoundController>();
		Statics.soundfx = true;
		Engine.Frame();
		Assert.Equal(Color.red, label.renderer.material.color);
		Assert.Equal(new Vector2(0.5f, 0.25f), label.renderer.material.mainTextureOffset);
		Assert.InRange(label.animation["Idle"].normalizedTime, 0.01f, 1);
		// Each of these scripts removes itself after its first frame, and the AudioSources of the
		// speaker and its child are removed too.
		Assert.Empty(label.GetComponents<MonoBehaviour>().Concat(speaker.GetComponentsInChildren<Component>().Where(c => c is AudioSource || c is MonoBehaviour)));

		GameObject grey = new GameObject("StarGrey", typeof(Renderer));
		GameObject star = Scenes.Child(grey.transform, "Star", typeof(Renderer));
		Add<MoveTo>(star, s => { s.delay = 0.5f; s.speed = 0.5f; s.distance = Vector3.up * 4; s.starSound = Resources.Load<AudioClip>("Sounds/click"); });
		Assert.False(star.renderer.enabled);
		Engine.Frame(0.6f);
		// 0.1 s past the 0.5 s delay the star has come 0.8 of its 4 units, so it covers the whole
		// distance in 0.5 s.
		Assert.Equal(3.2f, star.transform.localPosition.y, 3);
		Assert.True(star.renderer.enabled && GameObject.Find("One shot audio"));
		Engine.Frame(0.2f);
		Assert.Null(GameObject.Find("One shot audio"));
		Engine.Frame(0.3f);
		Assert.Equal(Vector3.zero, star.transform.localPosition);
		// Once the star is home, the grey parent is hidden and MoveTo removes itself.
		Assert.False(grey.renderer.enabled || star.GetComponent<MoveTo>());

		FadeOutText fade = Add<FadeOutText>(new GameObject("Fade"), s => { s.texts = new[] { label.GetComponent<TextMesh>() }; s.displayDuration = 1; });
		// 50 frames, about 0.83 s, fall within a displayDuration of 1, so the colour is unchanged;
		// by 140 frames the text is transparent and the fade object is switched off.
		Engine.Frames(50);
		Assert.Equal(Color.red, label.renderer.material.color);
		Assert.True(fade.gameObject.activeSelf);
		Engine.Frames(90);
		Assert.Equal(0, label.renderer.material.color.a);
		Assert.False(fade.gameObject.activeSelf);

		m.CreateCounter(new Vector3(0, 2, 0), "+3", Color.yellow);
		// One skittle per colour, red when isGreen is false and green when it is true, each with
		// an inactive halo light.
		Light[] halos = new[] { false, true }.Select(green => Add<ActivateIn>(new GameObject("Skittle"), a => {
			a.isGreen = green;
			a.halo = Scenes.Child(a.transform, "Halo", typeof(Light)).GetComponent<Light>();
			a.halo.gameObject.SetActive(false);
		}).halo).ToArray();
		GameObject snap = Scenes.Child(new GameObject("Basket").transform, "Ball");
		snap.transform.localPosition = new Vector3(3, 0, 0);
		snap.AddComponent<SnapTo>();
		Engine.Frames(30);
		TextMesh counter = Object.FindObjectOfType<RaiseFadeText>().GetComponent<TextMesh>();
		Assert.Equal("+3", counter.text);
		Assert.Equal(1.5f, counter.color.a, 1);
		Assert.True(counter.transform.position.y > 3 && counter.transform.localScale.x > 1.1f);
		// After 30 frames the halos are on and fading in at an alpha of 0.2 to 0.3; 100 frames
		// later they are nearly opaque, and ActivateIn and the counter text are gone.
		Assert.All(halos, h => Assert.InRange(h.color.a, 0.2f, 0.3f));
		Assert.Equal(new[] { "1 0", "0 1" }, halos.Select(h => h.color.r + " " + h.color.g));
		// SnapTo pulls the ball from x 3 to its parent's origin.
		Assert.InRange(snap.transform.localPosition.x, 0, 0.01f);
		Engine.Frames(100);
		Assert.Empty(Object.FindObjectsOfType<RaiseFadeText>().Concat<Component>(Object.FindObjectsOfType<ActivateIn>()));
		Assert.Equal(Vector3.zero, snap.transform.localPosition);
		Assert.True(halos.All(h => h.gameObject.activeSelf && h.color.a > 0.95f));

		Transform shaken = new GameObject("Shaken").transform;
		shaken.localPosition = Vector3.one;
		Add<Shake>(shaken.gameObject, s => { s.delay = 1; s.duration = 0.5f; s.amount = 0.1f; });
		Transform turned = new GameObject("Turned").transform;
		Add<TurnAround>(turned.gameObject, s => { s.speed = 90; s.axis = TurnAround.Axis.Z; });
		GameObject pushed = new GameObject("Pushed", typeof(Animation)), looped = new GameObject("Looped", typeof(Animation));
		looped.animation.Play("Loop");
		Add<SetAnimationInfo>(looped, s => { s.anime = "Loop"; s.triggerAnimation = pushed.animation; });
		// The first shake comes 0.8 to 1.2 s in here: Shake takes its first time as from the scene's start.
		bool moved = false;
		// 110 frames are about 1.83 s, long enough for the shake to start and end, and for
		// TurnAround at 90 degrees a second to reach 165 on z.
		for (int i = 0; i < 110; i++) {
			Engine.Frame();
			moved |= Vector3.Distance(shaken.localPosition, Vector3.one) is > 0 and < 0.15f;
		}
		Assert.True(moved);
		Assert.Equal(Vector3.one, shaken.localPosition);
		Assert.Equal(165, turned.eulerAngles.z, 1);
		Assert.True(pushed.animation.IsPlaying("PushPop"));

		Transform skittle = Scenes.Child(new GameObject("Skittles").transform, "Skittle").transform, ball = Scenes.Child(skittle.parent, "Ball").transform;
		skittle.tag = "Skittle";
		skittle.localScale = Vector3.one * 2;
		skittle.gameObject.AddComponent<DestroyVacuumed>();
		ball.gameObject.AddComponent<DestroyVacuumed>();
		Engine.Frames(20);
		// Within 20 frames the ball is destroyed and a Vacuum clone appears, and the skittle is
		// taken off its parent with its scale kept.
		Assert.True(!ball && GameObject.Find("Vacuum(Clone)") && skittle.parent == null);
		Assert.Equal(Vector3.one * 2, skittle.localScale);
		Engine.Frames(85);
		Assert.True(!skittle && GameObject.Find("Vacuum(Clone)"));

		GameObject vacuum = new GameObject("Vacuum", typeof(SphereCollider), typeof(Vacuum));
		vacuum.transform.position = Vector3.up;
		Engine.Frame();
		foreach (float y in new[] { 2f, 0 }) {
			Rigidbody b = new GameObject("Ball", typeof(SphereCollider), typeof(Rigidbody)) { tag = "Ball" }.rigidbody;
			b.transform.position = new Vector3(3, y, 0);
			vacuum.SendMessage("OnTriggerStay", b.collider);
			// Above it: 50 / 3.16 along the across part 3 / 3.16 of the way, for a 0.02 s step.
			Assert.Equal(y > 1 ? -0.3f : 0, b.velocity.x, 3);
			// Only the across part is pulled, so y and z stay at 0.
			Assert.Equal(0, b.velocity.y + b.velocity.z);
		}

		// The ground sits on layer 16, and its box top is at y -1.
		Transform ground = new GameObject("Ground", typeof(BoxCollider)) { layer = 16 }.transform;
		ground.position = Vector3.down * 1.5f;
		ground.localScale = new Vector3(100, 1, 100);
		Transform car = new GameObject("Car").transform;
		car.position = new Vector3(5, 2, 5);
		car.rotation = Quaternion.Euler(0, 90, 0);
		GameObject shadow = Scenes.Child(car, "Shadow", typeof(Renderer), typeof(DropShadow));
		Engine.Frame();
		// The expected spot starts half a unit above the car, runs 3.5 units down along the sun to
		// the ground's top at y -1, and sits 0.05 above it.
		Vector3 sun = m.sunLight.forward, spot = new Vector3(5, 2.5f, 5) + sun * (3.5f / -sun.y) + Vector3.up * 0.05f;
		Assert.True(Vector3.Distance(spot, shadow.transform.position) < 0.001f && shadow.renderer.enabled);
		Assert.Equal(90, shadow.transform.eulerAngles.y, 1);
		Assert.Equal("Shadows", shadow.transform.parent.name);
		// At z 80 the car is past the ground's 50-unit half extent, so the shadow is hidden.
		car.position = new Vector3(0, 2, 80);
		Engine.Frame();
		Assert.False(shadow.renderer.enabled);
		Object.Destroy(car.gameObject);
		// The shadow, now under a Shadows object, is destroyed within two frames of its car.
		Engine.Frames(2);
		Assert.False(shadow);

		Transform target = new GameObject("Target").transform;
		target.position = new Vector3(10, 0, 10);
		target.rotation = Quaternion.Euler(0, 90, 0);
		SmoothFollow follow = new GameObject("Follower", typeof(SmoothFollow)).GetComponent<SmoothFollow>();
		follow.target = target;
		m.camFollowScript.enabled = false;
		// The game camera stops following, so its turned rotation stays for LookAtCamera to match.
		m.gameCam.transform.rotation = Quaternion.Euler(30, 45, 0);
		Transform facing = new GameObject("Facing", typeof(LookAtCamera)).transform;
		Engine.Frames(300);
		// The target faces +x, so the follower ends 10 units behind it and 5 above, looking down
		// at it.
		Assert.True(Vector3.Distance(new Vector3(0, 5, 10), follow.transform.position) < 0.01f);
		Assert.True(Vector3.Distance(new Vector3(10, -5, 0).normalized, follow.transform.forward) < 0.01f);
		Assert.True(Vector3.Distance(m.gameCam.transform.forward, facing.forward) < 0.001f);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ToolsShowRatesShootTheScreenAndClick () {
		GameObject shot = new GameObject("Shot", typeof(TakeScreenShot));
		new GameObject("FPS", typeof(FPSDisplayer));
		Engine.Frames(40);
		// After 40 frames both labels read 60 frames a second.
		Assert.Equal(new[] { "60.00 FPS", "60 fps" }, Engine.Labels);
		Application.LoadLevel("Menu");
		Engine.Frame();
		GameObject again = new GameObject("Shot", typeof(TakeScreenShot));
		Engine.Frame();
		// After the level load the first TakeScreenShot survives, the second removes itself and
		// the FPS object is gone.
		Assert.True(shot && !again && !GameObject.Find("FPS"));
		Input.SetKey(KeyCode.F9, true);
		Engine.Frame();
		// F9 saves a shot named after the 1080 by 1920 resolution and a count that starts at 0.
		Assert.Equal(new[] { @"C:\S1080x1920_0.png" }, Engine.Screenshots);

		Statics.Click();
		Assert.Equal("click", GameObject.Find("One shot audio").audio.clip.name);
		// Ten frames let the click's one-shot object go before sound is switched off.
		Engine.Frames(10);
		Statics.soundfx = false;
		Statics.Click();
		Assert.Null(GameObject.Find("One shot audio"));
	}
}

/*
 * Plays story levels to check mines, missiles, skittles, crashes, pedestrians and the fall respawn
 * against each car's ball and Inventory counts. Each test builds the Game scene with Scenes.Play,
 * waits a set number of frames, and then fires triggers and collisions by SendMessage with
 * colliders taken from the built cars. The seed and platform are fixed in the constructor so that
 * input and random choices repeat across runs.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class WeaponsTest {
	Manager manager;

	public WeaponsTest () {
		Engine.Reset();
		Random.seed = 7;
		Application.platform = RuntimePlatform.WindowsEditor;
	}

	[Fact]
	public void MinesAndMissilesMakeHoldersDropTheBall () {
		manager = Scenes.Play("Data/Story", 1, 3);
		Transform hero = manager.allPlayers[0], rival = manager.allPlayers[1];
		Inventory inventory = hero.GetComponent<Inventory>();
		// LeftShift drops a mine at the hero's x position and uses one of its mines.
		Engine.Frames(70);

		Scenes.Press(KeyCode.LeftShift);
		Mine mine = Object.FindObjectOfType<Mine>();
		Assert.Equal(hero.position.x, mine.transform.position.x, 3);
		Assert.Equal(1, inventory.mines);
		// Raised 5 units, the hero cannot drop a mine, so the count stays at 1.
		hero.position += Vector3.up * 5;
		Scenes.Press(KeyCode.LeftShift);
		Assert.Equal(1, inventory.mines);
		hero.position -= Vector3.up * 5;
		Scenes.Press(KeyCode.LeftShift);
		// The third press finds no mines left, so only two mines exist.
		Scenes.Press(KeyCode.LeftShift);
		Assert.Equal(0, inventory.mines);
		Assert.Equal(2, Object.FindObjectsOfType<Mine>().Length);

		// The rival is put 4 units from the mine holding a ball. The mine's trigger then destroys
		// the mine, knocks the ball loose and throws the rival at a speed above 10.
		rival.position = mine.transform.position + Vector3.right * 4;
		Scenes.Catch(rival);
		Assert.True(rival.GetComponent<CarScript>().hasBall);
		Engine.Frames(70);
		mine.SendMessage("OnTriggerEnter", rival.FindChild("Colliders").GetChild(0).collider);
		Engine.Frame();
		Assert.False(mine);
		Assert.False(rival.GetComponent<CarScript>().hasBall);
		Assert.True(rival.rigidbody.velocity.magnitude > 10);

		Engine.Frames(70);
		Scenes.Catch(rival);
		// LeftAlt fires a missile at the rival, the car holding the ball, which uses one missile.
		Scenes.Press(KeyCode.LeftAlt);
		Missile missile = Object.FindObjectOfType<Missile>();
		Assert.Equal(rival, missile.target);
		Assert.Equal(1, inventory.missiles);
		Engine.Frame();
		// A hit on the hero's own body leaves the missile in place; only the hit on the rival
		// destroys it and drops the ball.
		missile.SendMessage("OnCollisionEnter", new Collision(hero.FindChild("Colliders").GetChild(0).collider));
		Engine.Frame();
		Assert.True(missile);
		missile.SendMessage("OnCollisionEnter", new Collision(rival.FindChild("Colliders").GetChild(0).collider));
		Engine.Frame();
		Assert.False(missile);
		Assert.False(rival.GetComponent<CarScript>().hasBall);
	}

	[Fact]
	public void HazardsKnocksAndRespawns () {
		manager = Scenes.Play("Data/Story", 1, 2);
		Transform hero = manager.allPlayers[0];
		CarScript car = hero.GetComponent<CarScript>();
		Engine.Frames(130);
		Transform skittle = GameObject.Find("Skittles").transform.GetChild(0);
		hero.SendMessage("OnTriggerEnter", skittle.collider);
		// The skittle's box and mesh colliders both enter, but only one drop is counted. The
		// skittle is then detached and vacuumed, which sets successScore to 2.
		hero.SendMessage("OnTriggerEnter", skittle.GetComponent<MeshCollider>());
		Assert.Equal(1, hero.GetComponent<Inventory>().drops);
		Assert.Null(skittle.parent);
		Assert.NotNull(skittle.GetComponent<DestroyVacuumed>());
		Assert.Equal(2f, car.successScore);

		Scenes.Catch(hero);
		Collider other = Scenes.Child(null, "Crate", typeof(Rigidbody), typeof(BoxCollider)).collider;
		other.rigidbody.velocity = new Vector3(10, 0, 0);
		// A knock right after catching leaves the ball held, while the same knock 130 frames later
		// drops it.
		hero.SendMessage("OnCollisionEnter", new Collision(other));
		Assert.True(car.hasBall);
		Engine.Frames(130);
		hero.SendMessage("OnCollisionEnter", new Collision(other));
		Assert.False(car.hasBall);

		// z = 40 lies past the ground's far edge at z = 20, so the next frame respawns the hero at
		// BallZero.
		hero.position = new Vector3(0, 0.2f, 40);
		Engine.Frame();
		Assert.Equal(manager.ballZeroPos.position, hero.position);
	}

	[Fact]
	public void APedestrianHitCountsOnce () {
		manager = Scenes.Play("Data/Story", 2, 1);
		Transform hero = manager.allPlayers[0];
		Engine.Frames(130);
		Collider body = GameObject.Find("Pedesterians").transform.GetChild(0).FindChild("Body").collider;
		hero.SendMessage("OnTriggerEnter", body);
		// The same pedestrian body enters twice, yet only one hit is counted, with successScore 5.
		hero.SendMessage("OnTriggerEnter", body);
		Assert.Equal(1, hero.GetComponent<Inventory>().hits);
		Assert.Equal(5f, hero.GetComponent<CarScript>().successScore);
	}
}

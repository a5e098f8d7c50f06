/*
 * Follows one rival car through its steering and throttle choices in played story levels. A fixed
 * seed and set positions make each choice land on a known frame: chasing a ball, reversing from a
 * wall, carrying a ball, shooting from the shooting area, and braking once the level is won. A
 * second test checks that a rival keeps to the ball it chases and turns to the other ball only
 * after its own ball is caught.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class RivalTest {
	public RivalTest () {
		Engine.Reset();
		Random.seed = 7;
	}

	[Fact]
	public void ARivalChasesEscapesShootsBacksUpAndStops () {
		Manager manager = Scenes.Play("Data/Story", 1, 1);
		Transform hero = manager.allPlayers[0], rival = manager.allPlayers[1];
		CarScript car = rival.GetComponent<CarScript>();
		Engine.Frames(2);
		Assert.Equal(1, car.throttle);
		// In the first frames the rival drives forward and steers right.
		Assert.True(car.horizontal > 0);

		// A box collider 4 units ahead of the rival on layer 9 makes it reverse and steer the
		// other way.
		GameObject wall = new GameObject("Wall", typeof(BoxCollider)) { layer = 9 };
		wall.transform.position = rival.position + rival.forward * 4;
		Engine.Frame();
		Assert.Equal(-1, car.throttle);
		Assert.True(car.horizontal < 0);
		Object.Destroy(wall);

		// The hero is moved away so that the rival is the one to catch the ball, after which it
		// drives forward turning left.
		hero.position = new Vector3(20, 0, -20);
		Engine.Frames(60);
		Scenes.Catch(rival);
		Engine.Frame();
		Assert.True(car.hasBall);
		Assert.Equal(1, car.throttle);
		Assert.True(car.horizontal < 0);

		Engine.Frames(250);
		// Placed on the shooting area, the rival shoots within two frames, and the ball records it
		// as the shooter.
		rival.position = GameObject.FindGameObjectWithTag("ShootingArea").transform.position;
		Engine.Frames(2);
		Assert.False(car.hasBall);
		Assert.Equal(rival.gameObject, Object.FindObjectsOfType<BallInfo>().Single().shooter);

		// A hero score of 4 completes the level, and the rival then stops with the handbrake on.
		hero.GetComponent<Inventory>().score = 4;
		manager.CheckTargetCompletion();
		Engine.Frame();
		Assert.Equal(0, car.throttle);
		Assert.True(car.doHandBrake);
	}

	[Fact]
	public void AChasingRivalKeepsItsBallUntilTheBallIsCaught () {
		Manager manager = Scenes.Play("Data/Story", 2, 2);
		Transform rival = manager.allPlayers[2], balls = GameObject.Find("Balls").transform;
		CarScript car = rival.GetComponent<CarScript>();
		// One ball is placed 20 units to the rival's left and one 20 units to its right, so the
		// sign of its steering shows which ball it chases.
		balls.GetChild(0).position = rival.position - rival.right * 20;
		balls.GetChild(1).position = rival.position + rival.right * 20;
		Engine.Frames(2);
		float side = Mathf.Sign(car.horizontal);
		for (int i = 0; i < 60; i++) {
			Engine.Frame();
			Assert.Equal(side, Mathf.Sign(car.horizontal));
		}

		// Another car catches the chased ball; the rival takes the other one.
		Scenes.Catch(manager.allPlayers[0], side < 0 ? 0 : 1);
		Engine.Frames(2);
		Assert.Equal(1, balls.childCount);
		// With one ball left, the steering flips toward the other side.
		Assert.Equal(-side, Mathf.Sign(car.horizontal));
	}
}

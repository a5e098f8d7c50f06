/*
 * Plays story scenes with a chosen car and feeds in keyboard axes, touches, tilt and velocities,
 * then checks what CarScript, PlayerControl and the Manager's controls make of them. Drive must
 * run before TouchOn, which reads the manager's GUI camera.
 */
using UnityEngine;
using Xunit;

public class DrivingTest {
	Manager manager;
	CarScript car;

	public DrivingTest () { Engine.Reset(); }

	/// <summary>
	/// SelectedCar must be set before the scene is built; the driven car is the first of
	/// allPlayers.
	/// </summary>
	void Drive (int carId) {
		PlayerPrefs.SetInt("SelectedCar", carId);
		manager = Scenes.Play("Data/Story", 1, 2);
		car = manager.allPlayers[0].GetComponent<CarScript>();
	}

	// Where the GUI camera shows a control, or a point x, y off its centre, in screen pixels.
	Touch TouchOn (Transform control, TouchPhase phase, float x = 0, float y = 0) {
		Camera gui = manager.guiCam;
		Vector3 d = control.position + new Vector3(x, y, 0) - gui.transform.position;
		// d over the half width (orthographicSize times aspect) gives -1 to 1 across the view,
		// which is shifted and halved to 0 to 1 and then scaled to pixels; a control at the
		// camera's centre lands at 540, 960 on a 1080 by 1920 screen.
		return new Touch(new Vector2((d.x / (gui.orthographicSize * gui.aspect) + 1) / 2 * Screen.width,
			(d.y / gui.orthographicSize + 1) / 2 * Screen.height), phase);
	}

	/// <summary>
	/// frontShare and rearShare split the motor torque between the axles: car 1 sends 0.5 / 1.5, a
	/// third, to the front, car 2 sends all of it and car 6 sends half.
	/// </summary>
	[Theory]
	[InlineData(1, 0.5f, 1)]
	[InlineData(2, 1, 0)]
	[InlineData(6, 1, 1)]
	public void TheKeyboardDrivesByDriveType (int carId, float frontShare, float rearShare) {
		Drive(carId);
		// On the editor platform the keyboard axes drive the car.
		Application.platform = RuntimePlatform.WindowsEditor;
		Input.SetAxis("Horizontal", 1);
		Input.SetAxis("Vertical", 1);
		Input.SetKey(KeyCode.Space, true);
		Engine.Frames(10);
		Assert.Equal(1, car.throttle);
		Assert.InRange(car.FrontLeftWheel.transform.localEulerAngles.y, 1, 30);
		// Space holds the handbrake at 7000 on the rear wheels, and releasing it drops that to
		// zero.
		Assert.Equal(7000, car.RearLeftWheel.brakeTorque);
		float torque = car.RearLeftWheel.motorTorque + car.FrontLeftWheel.motorTorque;
		Assert.True(torque > 0);
		Assert.Equal(frontShare / (frontShare + rearShare), car.FrontLeftWheel.motorTorque / torque, 3);
		Assert.True(car.FrontLeftWheel.motorTorque > -car.FrontRightWheel.motorTorque);

		Input.SetKey(KeyCode.Space, false);
		Engine.Frame();
		Assert.Equal(0, car.RearLeftWheel.brakeTorque);
		// After steering right the wheel graphic's z angle reads between 180 and 359.
		Assert.InRange(manager.steer.localEulerAngles.z, 180, 359);
	}

	[Fact]
	public void TouchesOnTheControlsSteerDriveAndBrake () {
		Drive(1);
		Engine.Frame();
		Input.SetTouches(TouchOn(manager.gasPedal, TouchPhase.Began), TouchOn(manager.left.transform, TouchPhase.Began),
			TouchOn(manager.handBrake, TouchPhase.Began));
		Engine.Frames(2);
		Assert.Equal(new[] { 1f, -1f }, new[] { car.throttle, car.horizontal });
		Assert.True(car.doHandBrake);
		Assert.True(manager.left.IsPlaying("Push"));

		PlayerControl control = car.GetComponent<PlayerControl>();
		control.autoThrottle = true;
		Input.SetTouches(TouchOn(manager.left.transform, TouchPhase.Stationary), TouchOn(manager.right.transform, TouchPhase.Began));
		Engine.Frame();
		// Holding left and right together cancels the steer and gives a throttle of -1.
		Assert.Equal(new[] { -1f, 0f }, new[] { car.throttle, car.horizontal });
		Input.SetTouches();
		Engine.Frame();
		// With autoThrottle on and no touches, the throttle goes to 1.
		Assert.Equal(1, car.throttle);
		Assert.True(manager.left.IsPlaying("Pop"));

		control.controlMode = PlayerControl.ControlMode.TILT;
		Input.acceleration = new Vector3(0.2f, 0, 0);
		Engine.Frame();
		// Tilt is scaled by 3, so 0.2 gives 0.6.
		Assert.Equal(0.6f, car.horizontal, 3);

		car.rigidbody.velocity = new Vector3(0, 0, 100);
		Engine.Frame();
		// Speed is cut to maxSpeed, and to 0.9 of it while the car has the ball.
		Assert.Equal(car.maxSpeed, car.rigidbody.velocity.magnitude, 3);
		car.hasBall = true;
		car.rigidbody.velocity = new Vector3(0, 0, 100);
		Engine.Frame();
		Assert.Equal(car.maxSpeed * 0.9f, car.rigidbody.velocity.magnitude, 3);
	}

	[Fact]
	public void TheWheelKeepsItsTurnAcrossTheBottom () {
		PlayerPrefs.SetInt("ControlMethod", (int)PlayerControl.ControlMode.STEERING);
		Drive(1);
		// Touches are offsets from the wheel's centre: first above and to the right, then below on
		// the right, then below on the left.
		Input.SetTouches(TouchOn(manager.steer, TouchPhase.Began, 0.05f, 0.3f));
		Engine.Frame();
		Assert.InRange(car.horizontal, 0.5f, 0.8f);
		Input.SetTouches(TouchOn(manager.steer, TouchPhase.Moved, 0.2f, -0.3f));
		Engine.Frame();
		Assert.Equal(1, car.horizontal);
		Input.SetTouches(TouchOn(manager.steer, TouchPhase.Moved, -0.2f, -0.3f));
		Engine.Frame();
		// Crossing the bottom keeps full right lock instead of flipping to the left.
		Assert.Equal(1, car.horizontal);
	}
}

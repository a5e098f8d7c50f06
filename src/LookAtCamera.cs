/*
 * Turns the object each frame to face the direction the game camera faces.
 */
using UnityEngine;

public class LookAtCamera:MonoBehaviour {	
	private Transform t;
	private Transform cam;

	void Start() {
		t = transform;
		cam = Manager.me.gameCam.transform;
	}

	void Update() {
		Quaternion look = Quaternion.LookRotation(cam.forward);
		t.rotation = look;
	}
}

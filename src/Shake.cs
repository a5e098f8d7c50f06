/*
 * Jitters an object around its starting local pose: it shakes for duration seconds, then snaps
 * back and waits about delay seconds before the next burst.
 */
using UnityEngine;

public class Shake : MonoBehaviour {
	
	Vector3 rootPos;
	Vector3 rootRot;
	Transform t;
	private float nextShake;
	public float delay = 3f;
	public float duration = 1f;
	public float amount = 0.05f;

	// Use this for initialization
	void Start () {
		t = transform;
		rootPos = t.localPosition;
		rootRot = t.localEulerAngles;

		NextShakeIt ();
		// The first burst comes 0.2 to 1 times delay after start, replacing the value NextShakeIt
		// just set.
		nextShake = Random.Range(delay*0.2f,delay);
	}

	void NextShakeIt ()
	{
		// For example, a delay of 3 gives a pause of 2.4 to 3.6 seconds.
		nextShake = Time.time + Random.Range(delay*0.8f,delay*1.2f);
		t.localPosition = rootPos;
		t.localEulerAngles = rootRot;
	}

	// Update is called once per frame
	void Update () {
		if (Time.time > nextShake && Time.time < nextShake + duration) {
			t.localPosition = rootPos + Random.Range(-amount,amount)*Vector3.right + Random.Range(-amount,amount)*Vector3.up;
			// With an amount of 0.05, the tilt varies by up to 2.5 degrees.
			t.localRotation = Quaternion.Euler(rootRot.x,rootRot.y,rootRot.z+Random.Range(-amount,amount)*50f);
		}else if(Time.time >= nextShake + duration ){
			NextShakeIt();
		}

	}
}

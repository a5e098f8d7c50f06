/*
 * Pushes Ball-tagged bodies inside this trigger sideways toward its starting position, but only
 * while they are above it.
 */
using UnityEngine;

public class Vacuum : MonoBehaviour {
	Vector3 origin;
	void Start()
	{
		origin = transform.position;
	}
	void OnTriggerStay(Collider col)
	{
		if (col.CompareTag("Ball")){
			if (col.transform.position.y > origin.y)
			{
				Vector3 weightedForce = origin - col.transform.position - col.rigidbody.velocity*.35f;
				// Strength falls with distance: a distance of 2 gives 25, and below about 0.67 it
				// caps at 75.
				float force = Mathf.Clamp(50/Mathf.Max(0.001f, weightedForce.magnitude),0,75);
				Vector3 dir = new Vector3(weightedForce.normalized.x, 0, weightedForce.normalized.z);
				col.transform.rigidbody.AddForce(dir*force);
			}
		}
	}
}

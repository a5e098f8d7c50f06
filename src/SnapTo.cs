/*
 * Eases its transform to its parent's origin for one second, then places it exactly there.
 */
using UnityEngine;

public class SnapTo : MonoBehaviour {

	public Transform t;

	void Start()
	{
		t = transform;
		Destroy (this, 1);
	}

	// Update is called once per frame
	void Update () {
		// Each frame it covers 20% of the remaining distance, so the speed depends on the frame
		// rate.
		t.localPosition = Vector3.Slerp (t.localPosition, Vector3.zero, 0.2f);
	}

	void OnDestroy()
	{
		if (t) {
			t.localPosition = Vector3.zero;	
		}
	}
}

/*
 * Starts the named animation at a random point so that copies do not play in step, then removes
 * itself.
 */
using UnityEngine;

public class SetRandomFrame : MonoBehaviour {

	public string animName;

	// Use this for initialization
	void Start () {
		Animation anim = GetComponent<Animation> ();
		anim [animName].normalizedTime = Random.Range (0f, 1f);
		Destroy (this);
	}
}

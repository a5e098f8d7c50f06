using UnityEngine;

public class SetTextureOffset : MonoBehaviour {

	public Vector2 offset;

	// Use this for initialization
	void Start () {
		// Applies the offset once and removes itself, so it cannot be changed later.
		renderer.material.mainTextureOffset = offset;
		Destroy (this);
	}
}

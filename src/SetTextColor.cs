using UnityEngine;

public class SetTextColor : MonoBehaviour {

	// Use this for initialization
	void Start () {
		// Copies the TextMesh color into the material once, then removes itself.
		renderer.material.color = GetComponent<TextMesh> ().color;
		Destroy (this);
	}
}

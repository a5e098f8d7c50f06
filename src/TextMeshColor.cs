/*
 * Copies the TextMesh colour onto the material once, then removes itself.
 */
using UnityEngine;

public class TextMeshColor : MonoBehaviour {

	void Awake () {
		renderer.material.color = GetComponent<TextMesh>().color;
		Destroy (this);
	}
}

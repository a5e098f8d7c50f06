/*
 * Shows a floating text that rises, grows and fades over two seconds, then destroys itself.
 */
using UnityEngine;

public class RaiseFadeText : MonoBehaviour {

	Transform t;
	TextMesh mesh;
	public string text = "1"; 
	public Color color = Color.white;
	private float timeStarted;

	// Use this for initialization
	void Start () {
		t = transform;
		timeStarted = Time.time;
		mesh = GetComponent<TextMesh> ();
		mesh.text = text;
		Destroy (gameObject,2f);
	}
	
	// Update is called once per frame
	void Update () {
		// Elapsed time is capped at 2 s. The rise speed falls from 4 units/s to 0, the scale grows
		// from 1 to 1.5, and alpha falls from 2 to 0, so the text only drops below full opacity in
		// the second second.
		float timePassed = Mathf.Min (2f, Time.time - timeStarted);
		t.Translate (0f, Time.deltaTime * (2f - timePassed) * 2f, 0f);
		t.localScale = Vector3.one * (1f + timePassed/4f);

		color.a = 2f - timePassed;
		mesh.color = color;
	}
}

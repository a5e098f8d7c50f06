/*
 * Keeps a shadow object on the ground under its original parent. Each late frame it casts a ray
 * along the sun light's direction onto layer 16 only, and hides the renderer when nothing is hit.
 * It destroys itself once that parent is gone.
 */
using UnityEngine;

public class DropShadow : MonoBehaviour {
	
	private Transform t;
	private Renderer r;
	public Transform model;
	public float bias;
	private Vector3 orjScale;
	public bool resizeShadow;
	private Transform directionalLight;
	
	// Use this for initialization
	void Start () {
		t=transform;
		r=renderer;
		// The parent is remembered before reparenting under "Shadows", so the shadow no longer
		// inherits the model's rotation or scale.
		model=t.parent;
		t.parent=GameObject.Find("Shadows").transform;
		orjScale=t.lossyScale;
		directionalLight=Manager.me.sunLight;
	}
	void LateUpdate () {
		if (model) {
			RaycastHit hit;
			if (Physics.Raycast(model.position+Vector3.up*(0.5f+bias),directionalLight.forward,out hit,100,(1<<16))) {
				t.position=hit.point+hit.normal*0.05f;
				// This sets up to the surface normal, and the ray starts 0.5 plus bias above the
				// model.
				t.up-=t.up-hit.normal;
				t.Rotate(0,model.localEulerAngles.y,0);
				if (resizeShadow) {
					// Width follows the cosine of the tilt but never drops below half: a 90-degree
					// roll gives 0.5.
					t.localScale=new Vector3(orjScale.x*Mathf.Max(0.5f,Mathf.Abs(Mathf.Cos(model.eulerAngles.z*Mathf.PI/180))),orjScale.y,orjScale.z*Mathf.Max(0.5f,Mathf.Abs(Mathf.Cos(model.eulerAngles.x*Mathf.PI/180))));
				}
				r.enabled=true;
			} else {
				r.enabled=false;
			}
		} else {
			Destroy(gameObject);
		}
	}
}

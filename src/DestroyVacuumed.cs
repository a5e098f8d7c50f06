/*
 * Shrinks a detached object to nothing after a short delay, spawns Manager.me.vacuumEffect and
 * destroys both. Objects tagged Skittle or Pedestrian wait 1.5 seconds first, others start at
 * once, and a 2-second destroy is always scheduled as a backstop.
 */
using UnityEngine;

public class DestroyVacuumed : MonoBehaviour {
	private Vector3 initScale;
	private float startTime;
	private Transform t;
	private float delay;
	private bool done;
	// Use this for initialization
	void Start () {
		t=transform;
		t.parent=null;
		startTime=Time.time;
		initScale=t.localScale;
		if (CompareTag("Skittle") || CompareTag("Pedestrian")) {
			delay=1.5f;
		}
		Destroy(gameObject,2);
	}
	
	// Update is called once per frame
	void Update () {
		if (!done && (Time.time>startTime+delay)) {
			// The shrink lasts 0.1 second: 0.05 s after the delay, sc is 0.5 and the scale is 0.75
			// of the original.
			float sc=((Time.time-startTime-delay)*10);
			t.localScale=initScale*Mathf.Clamp(1-sc*sc,0,1);
			if (sc>=1) {
				done=true;
				Destroy(gameObject,0.1f);
				GameObject go=(GameObject)Instantiate(Manager.me.vacuumEffect,transform.position,Quaternion.identity);
				Destroy(go,0.5f);
			}
		}
	}
}

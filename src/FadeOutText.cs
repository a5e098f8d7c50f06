/*
 * Fades all given TextMeshes in when enabled, holds them for displayDuration seconds, then fades
 * them out and deactivates the object.
 */
using UnityEngine;

public class FadeOutText : MonoBehaviour {
	public TextMesh[] texts;
	public float displayDuration=8f;
	private Material[] mats;
	private Color[] colors;
	private float alpha;
	private float toAlpha=1;
	private float timeStarted;
	
	void OnEnable () {
		colors=new Color[texts.Length];
		mats=new Material[texts.Length];
		for (int i = 0; i < texts.Length; i++) {
			colors[i]=texts[i].color;
			mats[i]=texts[i].GetComponent<Renderer>().material;
			colors[i].a=alpha;
			mats[i].color=colors[i];
		}
		timeStarted=Time.time;
		alpha=0;
		toAlpha=1;
	}
	void Update () {
		float diff=toAlpha-alpha;
		if (Mathf.Abs(diff)>0.01f) {
			// Eases toward the target at a rate of 6 per second and snaps once within 0.01, so a
			// fade settles in roughly a second.
			alpha+=diff*Time.deltaTime*6;
		} else {
			alpha=toAlpha;
			if (alpha==0) {
				gameObject.SetActive(false);
			}
		}
		for (int i = 0; i < texts.Length; i++) {
			Color c=colors[i];
			c.a=alpha;
			mats[i].color=c;
		}
		// Starting the fade-out only changes the target; Update reaches 0 later.
		if (Time.time>timeStarted+displayDuration) {
			toAlpha=0;
		}
	}
}

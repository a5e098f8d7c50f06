/*
 * Removes all child AudioSources at Awake when sound effects are off, then removes itself.
 */
using UnityEngine;

public class SoundController : MonoBehaviour {
	void Awake () {
		if (!Statics.soundfx) {
			AudioSource[] soundSources = GetComponentsInChildren<AudioSource>();
			foreach(AudioSource s in soundSources) {
				Destroy(s);
			}
		}
		Destroy (this);
	}
}

/*
 * Holds settings shared across scenes as static flags; Click plays the click sound only when sound
 * effects are on.
 */
using UnityEngine;

public class Statics : MonoBehaviour {
	public static bool toOptions = false;
	public static bool music = true;
	public static bool soundfx = true;
	
	public static void Click(){
		if (soundfx) {
			AudioSource.PlayClipAtPoint((AudioClip)Resources.Load("Sounds/click"),Vector3.zero);
		}
	}
}

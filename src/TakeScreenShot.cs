/*
 * Keeps one instance alive across scenes and saves a PNG screenshot when F9 is pressed.
 */
using UnityEngine;
using System.Collections;

public class TakeScreenShot : MonoBehaviour {

	void Start () {
		
		// A later copy finds the earlier instance and destroys itself.
		if (FindObjectsOfType(GetType()).Length > 1) {
			Destroy (gameObject);
		}else{
			DontDestroyOnLoad (gameObject);
		}
	}
	
	void Update () {
		if (Input.GetKeyDown (KeyCode.F9)) {
			StartCoroutine(SaveScreenshot());
		}
	}
	
	IEnumerator SaveScreenshot() 
	{
		// Waiting for the end of the frame captures the fully rendered frame. The file name holds
		// the resolution and whole seconds since start, so 1080x1920 at 42.7 s gives
		// "S1080x1920_42.png".
		yield return new WaitForEndOfFrame();
		
		Application.CaptureScreenshot(@"C:\S"+Screen.width+"x"+Screen.height+
		                              "_"+(int)Time.time+".png");
		
	}
}

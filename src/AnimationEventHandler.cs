/*
 * Passes the animation events CarIn, CarOut and PackOut on to the main camera as messages of the
 * same names, each of which needs a receiver there.
 */
using UnityEngine;

public class AnimationEventHandler : MonoBehaviour {
	private void CarIn(){
		Camera.main.SendMessage("CarIn");
	}
	private void CarOut(){
		Camera.main.SendMessage("CarOut");
	}
	private void PackOut(){
		Camera.main.SendMessage("PackOut");
	}
}

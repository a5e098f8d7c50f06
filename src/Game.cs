/*
 * Passes click ids to Manager.me; a missing receiver raises no error.
 */
using UnityEngine;

public class Game : MonoBehaviour {

	private void Clicked(string id) {
		Manager.me.SendMessage("Clicked",id,SendMessageOptions.DontRequireReceiver);
	}
}

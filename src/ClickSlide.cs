/*
 * Plays a press animation when the object is clicked: it eases toward an offset position or
 * smaller scale, then back to rest, and only after returning sends "Clicked" with the id to the
 * main camera.
 */
using UnityEngine;

public class ClickSlide : MonoBehaviour {
	public enum Axis{NO, X,Y,Z, SCALE};
	
	public Axis axis=Axis.X;
	Vector3 rootPos, toPos;
	public string id;
	public float amount=0.3f;
	
	Transform t;
	bool clicked;
	// Use this for initialization
	void Start () {
		t = transform;
		if (axis == Axis.SCALE){
			rootPos = t.localScale;
		} else {
			rootPos = t.localPosition;
		}
		
		toPos= rootPos;
	}
	
	// Update is called once per frame
	void Update () {
		float remDist = 0.0f;
		if (axis == Axis.SCALE){
			remDist = (toPos-t.localScale).magnitude;
		} else {
			remDist = (toPos-t.localPosition).magnitude;
		}
		// Each frame halves the remaining gap, so with amount 0.3 the 0.003 threshold is reached
		// after about seven frames.
		if (remDist < Mathf.Abs(amount)/100){
			if (toPos != rootPos){
				toPos = rootPos;
			} else {
		
				if (clicked){
					clicked = false;
					Camera.main.SendMessage("Clicked", id, SendMessageOptions.DontRequireReceiver);
				}
			}
		} else {
			if (axis == Axis.SCALE){
				t.localScale = Vector3.Lerp(t.localScale, toPos, 0.5f);
			} else {
				t.localPosition = Vector3.Lerp(t.localPosition, toPos, 0.5f);
			}
		}
	}
	
	void OnMouseOver(){
		// The clicked flag blocks new presses until the return trip finishes.
		if (Input.GetMouseButtonDown(0) && !clicked){
			if (axis == Axis.SCALE){
				toPos = rootPos*(1-amount);
			} else {
				toPos = rootPos +(axis == Axis.X? Vector3.right: (axis == Axis.Y? Vector3.up: (axis == Axis.Z? Vector3.forward: Vector3.zero)))*amount;
			}
			Statics.Click();
			clicked = true;
		}
	}
}

/*
 * Sizes and places its object in a camera's view from percentages of the visible area at the
 * object's local depth. Awake takes the camera on the object tagged GUICam, or else the first
 * camera, adds this component to a static shared list and lays it out; OnEnable lays it out again
 * and OnDestroy drops it from the list. ReposYourSelf turns the percent fields into fractions,
 * scales the size by wideFactor in landscape, and passes them to Locate, which writes local
 * position and scale.
 */
using System.Collections.Generic;
using UnityEngine;

public class LocateOnScreen : MonoBehaviour
{
	public enum HorizontalAlign {
		NONE,
		LEFT,
		RIGHT
	}
	
	public enum VerticalAlign {
		NONE,
		TOP,
		BOTTOM
	}
	[HideInInspector]
	public static List<LocateOnScreen> scaleableObjects = new List<LocateOnScreen>();

	[Tooltip("Percentage Of Screen from -50 to 50 (%)")]
	public Vector2 locatePosition;
	[Tooltip("Percentage Of Screen from 0 to 100 (%)")]
	public Vector2 scale;
	[Tooltip("Wide Screen Scale Factor")]
	public float wideFactor = 1;
	//to make it independant from wscreen resolution only
	public bool keepAspectByX;
	public bool keepAspectByY;
	public HorizontalAlign hAlign;
	public VerticalAlign vAlign;
	private Camera locateCamera;

	void Awake(){		
		GameObject guiCam = GameObject.FindGameObjectWithTag ("GUICam");
		if(guiCam){
			locateCamera = guiCam.GetComponent<Camera>();
		}
		if(!locateCamera){
			locateCamera = Camera.allCameras[0];
		}
		RegisterScalableObject (this);
		ReposYourSelf ();
	}

	void OnEnable(){
		ReposYourSelf ();
	}

	void Locate(Transform obj, float x, float y, float width, float height, bool dockX, bool dockY, HorizontalAlign hAlign, VerticalAlign vAlign){
		float z = obj.localPosition.z;
		Vector3 ltpoint = locateCamera.ScreenToWorldPoint (new Vector3(0, 0, z));
		Vector3 rbpoint = locateCamera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, z));
		// View size in world units at depth z; a position x of 0.25 lands a quarter of this width
		// along.
		Vector2 scr = (rbpoint - ltpoint);
		float scrAspect = scr.x / scr.y;
		float tAspect = obj.localScale.x/obj.localScale.y;
		
		Vector3 size = new Vector3(scr.x * width, scr.y * height, obj.localScale.z);
		// Width drives height through the object's current x/y ratio; with both flags set, width
		// drives on portrait or square views. E.g. scr.x 10, width 0.2, tAspect 2 gives 2 by 1,
		// and z grows by the same factor as x.
		if (keepAspectByX && !keepAspectByY || ( keepAspectByX && keepAspectByY && scrAspect <= 1 )) { 
			size = new Vector3(scr.x * width, scr.x * width / tAspect, obj.localScale.z * scr.x * width / obj.localScale.x);
		}
		if (!keepAspectByX && keepAspectByY || ( keepAspectByX && keepAspectByY && scrAspect > 1 )) {
			size = new Vector3(scr.y * height * tAspect, scr.y * height, obj.localScale.z * scr.y * height / obj.localScale.y);
		}

		float Hoffset = 0;
		// LEFT adds half the new width and RIGHT subtracts it, so the object is moved off the
		// computed point by half its size.
		switch (hAlign) {
			case HorizontalAlign.LEFT:
				Hoffset = size.x * 0.5f;break;
			case HorizontalAlign.RIGHT:
				Hoffset = -size.x * 0.5f;break;
			default: 
				break;
		}

		float Voffset = 0;
		switch (vAlign) {
		case VerticalAlign.BOTTOM:
			Voffset = size.y * 0.5f;break;
		case VerticalAlign.TOP:
			Voffset = -size.y * 0.5f;break;
		default: 
			break;
		}
		
		Vector3 position = new Vector3(scr.x * x + Hoffset, scr.y * y + Voffset, z);
		obj.localPosition = position;
		obj.localScale = size;
		obj.localRotation *= Quaternion.identity;
	}
	
	public void ReposYourSelf(){
		float wide = 1;
		// The wide factor applies only when the screen is wider than tall.
		if (Screen.width > Screen.height) {
			wide = wideFactor;
		}
		Locate (transform, locatePosition.x / 100, locatePosition.y / 100, scale.x / 100 * wide, scale.y/ 100 *wide, keepAspectByX, keepAspectByY, hAlign, vAlign);
	}

	void OnDestroy(){
		UnRegisterScalableObject (this);
	}

	void RegisterScalableObject(LocateOnScreen los){
		scaleableObjects.Add (los);
	}
	
	void UnRegisterScalableObject(LocateOnScreen los){
		scaleableObjects.Remove (los);
	}
}

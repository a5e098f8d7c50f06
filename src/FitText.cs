/*
 * Fits the TextMesh to width times the parent's world x scale, at start and whenever it becomes
 * visible.
 */
using UnityEngine;

public class FitText : MonoBehaviour {
	
	public float width;
	
	void OnBecameVisible(){
		FitTextIt();
	}
	// Use this for initialization
	void Start () {
		FitTextIt();
	}
	
	private void FitTextIt(){
		TextMesh tm=gameObject.GetComponent<TextMesh>();
		TextSize ts=new TextSize(tm);
		ts.FitToWidth(transform.parent.lossyScale.x*width);
	}
}

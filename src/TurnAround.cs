/*
 * Spins this object every frame about one axis at speed degrees per second, in local or world
 * space as isLocal chooses.
 */
using UnityEngine;

public class TurnAround : MonoBehaviour {
	/// <summary>
	/// Values start at 1, so a zero value matches no case and the object stays still.
	/// </summary>
	public enum Axis {X=1, Y, Z};
	public bool isLocal = false;
	public  Axis axis = Axis.Y;
	public float speed =0.1f;

	
	void Update () {
		switch (axis)
		{
		case Axis.X:
			transform.Rotate (speed*Time.deltaTime,0,0, isLocal? Space.Self : Space.World);
			break;
		case Axis.Y:
			transform.Rotate (0, speed*Time.deltaTime, 0, isLocal? Space.Self : Space.World);
			break;
		case Axis.Z:
			transform.Rotate (0,0, speed*Time.deltaTime,isLocal? Space.Self : Space.World);
			break;
		default:
				break;
		}
	}
}

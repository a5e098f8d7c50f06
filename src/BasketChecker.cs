/*
 * Holds this trigger's place in the sequence that BallInfo expects to be entered as 1, 2, 3.
 */
using UnityEngine;

public class BasketChecker : MonoBehaviour {
	public int order = 0;
}

/*
 * Plain public counters and identifiers with no behaviour of their own.
 */
using UnityEngine;

public class Inventory : MonoBehaviour {
	public int missiles=10;
	public int mines=10;
	
	public int score;
	public int hits;
	public int drops;
	
	public int carNo;
	public int groupNo;
	
	public string carName="Player";
}

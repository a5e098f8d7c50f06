/*
 * Drives a computer-controlled car by writing throttle and steering into its CarScript on each
 * frame. Update first steers by the current mode. It then picks the mode for the next frame from
 * whether the car holds a ball and whether a free ball exists. Last, it may drop a mine or launch
 * a missile. Each steering branch turns a signed heading angle to its goal into a sine for
 * steering and a cosine for throttle.
 */
using UnityEngine;

public class AIControl : MonoBehaviour
{
	public enum AIMode
	{
		STAY, CATCH, SHOOT, FOLLOW, ESCAPE
	}
	private CarScript carScript;
	/// <summary>
	/// STAY matches no steering branch, so the car sits with zero input until the first mode switch
	/// at the end of Update.
	/// </summary>
	private AIMode mode = AIMode.STAY;
	private Transform target;
	private Vector3 targetPoint;
	private Transform t;
	/// <summary>
	/// This holds the time of the last ESCAPE retarget, not a position, so the escape point is
	/// refreshed at most once per second.
	/// </summary>
	private float lastEscapePos;
	
	private Manager manager;
	private float lastMineTime;
	private float lastMissileTime;
	/// <summary>
	/// This value is both the length of the obstacle ray and the near-distance threshold for
	/// reversing and handbraking.
	/// </summary>
	private float approximateSensor = 8f;
	private void Awake ()
	{
		t = transform;
		manager = Manager.me;
		carScript = GetComponent<CarScript>();
	}

	private void Update ()
	{
		if (!Manager.me.gameOver){
			float horizontal = 0;
			float throttle = 0;
			if (mode == AIMode.FOLLOW){
				if(target){
					Vector3 distance = target.position - t.position;
					Vector3 dVector3 = new Vector3(distance.x, 0f, distance.z);
					float angle = Angle(t.forward, dVector3);
					// Example: a target 90 degrees to the right gives angle 90, steering 1 and
					// throttle 0, while a target dead ahead gives steering 0 and throttle 1.
					horizontal = Mathf.Sin(angle * Mathf.Deg2Rad);
					throttle = Mathf.Cos(angle * Mathf.Deg2Rad);
					// Following never reverses by itself: a target behind still gives forward
					// throttle while the sine turns the car.
					if(throttle<0f) throttle = -throttle;
					// Anything on layer 9 within sensor range ahead makes the car back up with
					// mirrored steering, so it turns the other way while reversing.
					if(Physics.Raycast(t.position, t.forward, approximateSensor, 1<<9)){
						throttle = -1f;
						horizontal = -horizontal;
					}
						
				}
				else {
					throttle = 0f;
					horizontal = 0f;
				}
			}		
			else if (mode == AIMode.CATCH){
				if(target!=null){
					Vector3 distance = target.position - t.position;
					Vector3 dVector3 = new Vector3(distance.x, 0f, distance.z);
					float angle = Angle(t.forward, dVector3);
					horizontal = Mathf.Sin(angle * Mathf.Deg2Rad);
					// Throttle is full forward or full reverse. The next line allows reverse only
					// when the ball is behind and within sensor range, so a far ball behind is
					// reached by turning forward.
					throttle = Mathf.Sign(Mathf.Cos(angle * Mathf.Deg2Rad));
					if((throttle<0) && (distance.magnitude>approximateSensor)) throttle = -throttle;
					
					if(throttle>0){
						// When the car is fast and near the ball, the handbrake locks and steering
						// goes hard left for the first 5 s of every 10 s, then hard right for the
						// rest.
						if((rigidbody.velocity.magnitude>10f) && (distance.magnitude<approximateSensor)){
							horizontal = (Time.time%10f<5f)?-1:1;
							carScript.HandBrake(true);
						}
						else {
							carScript.HandBrake(false);
						}
					}
					else {
						carScript.HandBrake(false);
					}

					if(Physics.Raycast(t.position, t.forward, approximateSensor, (1<<9)|(1<<10)|(1<<11))){
						throttle = -1f;
						horizontal = -horizontal;
					}
				}
				else{
					// With no ball target, a random ball is taken here and steering stays zero for
					// this frame.
					target = manager.GetRandomBall();
				}
			}		
			else if (mode == AIMode.ESCAPE){
				if(Time.time>lastEscapePos + 1){
					lastEscapePos = Time.time;
					targetPoint = Vector3.zero;
	                Vector3 toplam = Vector3.zero;
	                foreach (Transform item in Manager.me.allPlayers){
	                    if (!item.Equals(t)){
							toplam += item.position;
						}
	                }
	                // Aims away from the other players by negating their mean position, mirrored
	                // through the world origin. Example: others at (10,0,0) and (20,0,0) sum to
	                // (30,0,0), which divided by 2 is (15,0,0), so the point is (-15,0,0). The
	                // divisor counts this car as one of allPlayers.
	                targetPoint = -toplam / (Manager.me.allPlayers.Length - 1);
				}
                Vector3 distance = targetPoint - t.position;
				Vector3 dVector3 = new Vector3(distance.x, 0f, distance.z);
				float angle = Angle(t.forward, dVector3);
				horizontal = Mathf.Sin(angle * Mathf.Deg2Rad);
				throttle = Mathf.Sign(Mathf.Cos(angle * Mathf.Deg2Rad));
				if((throttle<0) && (distance.magnitude>approximateSensor)) throttle = -throttle;
					
				if(throttle>0){
					// Escape uses looser thresholds than CATCH: the handbrake engages only above
					// speed 20 and within 5 units of the point.
					if((rigidbody.velocity.magnitude>20f) && (distance.magnitude<5f)){
						horizontal = (Time.time%10f<5f)?-1:1;
						carScript.HandBrake(true);
					}
					else {
						carScript.HandBrake(false);
					}
				}
				else {
					carScript.HandBrake(false);
				}

				if(Physics.Raycast(t.position, t.forward, approximateSensor, (1<<9)|(1<<10)|(1<<11))){
					throttle = -1f;
					horizontal = -horizontal;
				}
			}		
			else if (mode == AIMode.SHOOT){
				Vector3 distance = targetPoint - t.position;
				// The car keeps driving while more than 4 units from the shooting point, or once
				// more than shootDelay + 9 s have passed since the catch. It throws only when it
				// is close and still within that time.
				if(distance.magnitude>4f || Time.time>carScript.lastBallCatch + Manager.shootDelay+9){
					Vector3 dVector3 = new Vector3(distance.x, 0f, distance.z);
					float angle = Angle(t.forward, dVector3);
					horizontal = Mathf.Sin(angle * Mathf.Deg2Rad);
					throttle = Mathf.Sign(Mathf.Cos(angle * Mathf.Deg2Rad));
					if((throttle<0) && (distance.magnitude>approximateSensor)) throttle = -throttle;

					if(throttle>0){
						if((rigidbody.velocity.magnitude>20f) && (distance.magnitude<5)){
							horizontal = (Time.time%10f<5f)?-1:1;
							carScript.HandBrake(true);
						}
						else {
							carScript.HandBrake(false);
						}
					}
					else {
						carScript.HandBrake(false);
					}

					if(Physics.Raycast(t.position, t.forward, approximateSensor, (1<<9)|(1<<10)|(1<<11))){
						throttle = -1f;
						horizontal = -horizontal;
					}
				}						
				else{
					carScript.ThrowBall();
				}
			}
			// Values for the current mode are applied before the mode is changed below, so a mode
			// switch takes effect on the next frame.
			carScript.throttle = throttle;
			carScript.horizontal = horizontal;
			
			// Mode order: with no ball, CATCH if a free ball exists and FOLLOW otherwise; with a
			// ball, ESCAPE right after the catch and SHOOT after that.
			if(!carScript.hasBall && manager.isThereAvailableBall()){
				// Ball chosen only on entering CATCH; a ball caught or gone is replaced by the
				// CATCH branch above.
				if(mode != AIMode.CATCH)
				{
					mode = AIMode.CATCH;
					target = manager.GetRandomBall();
				}
			}
			else if(!carScript.hasBall){
				if(mode != AIMode.FOLLOW)
				{
					mode = AIMode.FOLLOW;
					// The target is set only when entering FOLLOW; if RandomPlayerHavingBall
					// returns nothing for this groupNo, FindClosestEnemy supplies it.
					target = manager.RandomPlayerHavingBall(carScript.inventory.groupNo);
					if (!target) {
						target = manager.FindClosestEnemy(t, true);
					}
				}
			}
			else if(Time.time<carScript.lastBallCatch + Manager.shootDelay+1) {
				// ESCAPE is reassigned on every frame of this window, while the escape point
				// follows its own one-second timer.
				mode = AIMode.ESCAPE;
			}
			else if(mode != AIMode.SHOOT){
				mode = AIMode.SHOOT;
				Transform shootingArea = Manager.me.GetAccesibleShootingPoint();
				Vector3 halfSize = shootingArea.lossyScale/2;
				// Picks a random point on the shooting area's horizontal footprint, sized by its
				// world scale. Example: scale (6,1,4) gives x offsets from -3 to 3 and z offsets
				// from -2 to 2. The point is chosen only on entering SHOOT.
				targetPoint = shootingArea.position+new Vector3(Random.Range(-halfSize.x, halfSize.x), 0, Random.Range(-halfSize.z, halfSize.z));
			}
			
			// Mines need stock, IsPlayerHavingBall true for this car, and 3 s since the catch.
			// Then one drops every 5 s, or on any frame with a 1 in 10000 chance.
			if(carScript.inventory.mines>0 && manager.IsPlayerHavingBall(t) && Time.time>carScript.lastBallCatch+3f){
				if(Time.time>lastMineTime+5f || Random.Range(0, 10000)==0){
					lastMineTime = Time.time;
					carScript.DropMine();
				}
			}
			
			// While IsAnyoneHasBall is true, missiles fire at most once every 20 s, apart from the
			// same 1 in 10000 chance on each frame.
			if(carScript.inventory.missiles>0 && manager.IsAnyoneHasBall(t)){
				if(Time.time>lastMissileTime+20f || Random.Range(0, 10000)==0){
					lastMissileTime = Time.time;
					carScript.LaunchMissile();
				}
			}
		}
		else {
			// After game over the car is held still with zero input and the handbrake on.
			carScript.throttle = 0;
			carScript.horizontal = 0;
			carScript.HandBrake(true);
		}
	}

	/// <summary>
	/// Returns the unsigned angle between a and b, signed by the y of their cross product. With
	/// Unity's axes, a direction to the right of forward is positive and one to the left is
	/// negative.
	/// </summary>
	public float Angle (Vector3 a, Vector3 b)
	{
	    float angle = Vector3.Angle(a,b);
	    return angle * Mathf.Sign(Vector3.Cross(a,b).y);
	}
	
	/// <summary>
	/// When the given transform is the current target, the target is dropped and the mode goes back
	/// to STAY.
	/// </summary>
	private void ReTarget (Transform me)
	{
		if (me.Equals(target)) {
			mode = AIMode.STAY;
			target = null;
		}
	}
}

using UnityEngine;
using System;
using System.Xml;
using System.Globalization;

/// <summary>
/// Driving, ball handling, hazards and scoring for one car; car stats come from the Cars data file,
/// so Inspector values for speed, power, mass, drive type and vacuum are overwritten at start.
/// </summary>
public class CarScript : MonoBehaviour {
	
	public enum ForceTypes{FRONT, REAR, ALLWHEEL}					//Front wheel drive, rear wheel drive or all wheel drive
	public enum Axis{X,Y,Z};										//Used in case we need to rotate a 3d model child to make it align with forward direction
	
	public WheelCollider FrontLeftWheel;							//Reference to collider holding front left wheel component
	public WheelCollider FrontRightWheel;							//Reference to collider holding front right wheel component
	public WheelCollider RearLeftWheel;								//Reference to collider holding rear left wheel component
	public WheelCollider RearRightWheel;							//Reference to collider holding rear right wheel component
	public Transform RearLeftWheelTransform2;						//Reference to optional rear left wheel 3D model child that is not part of hub
	public Transform RearRightWheelTransform2;						//Reference to optional rear right wheel 3D model child that is not part of hub
	private Transform FrontLeftWheelTransform;						//Reference to transform of hub game object holding front left wheel component
	private Transform FrontRightWheelTransform;						//Reference to transform of hub game object holding front right wheel component
	private Transform RearLeftWheelTransform;						//Reference to transform of hub game object holding rear left wheel component
	private Transform RearRightWheelTransform;						//Reference to transform of hub game object holding rear right wheel component
	public float throttle;											//Value given by user when pressing up/down and translated into -1.0 to 1.0  range to set motor torque
	public float horizontal;										//Value given by user when pressing left/right and translated into -1.0 to 1.0  range to turn wheels
	public bool spinning;											//Used to show/hide spin skid marks
	public Transform directionalLight;								//Reference to game object holding main directional light
	
	public string nickName = "Nick Name";							//Brief description that can be used i.e. display it above the player
	public float ballSpeedDrop = 10f;								//Slow down percentage when holding a ball
	public float power = 1000f;										//Forward driving torque to apply against the wheels of this player. [min=170; max=350]
	public ForceTypes forceType = ForceTypes.ALLWHEEL;				//Front wheel drive, rear wheel drive or all wheel drive
	public float frontFriction = 1f;								//How much friction front wheels have (assuming front drive or all wheel drive)
	public float sideFriction = 1f;									//How much friction side wheels have
	
	public float maxSpeed = 30f;									//Player's top speed
	public Vector3 centerOfMass = Vector3.zero;						//If object's weight not evenly distributed, adjust this value
	public AudioSource motorSound;									//Sound to play for running engine
	public AudioSource brakeSound;									//Sound to play when player brakes
	public GameObject skidMark;										//Prefab we spawn to simulate skidding
	public GameObject basketEffect;									//Prefab we spawn when a ball goes into a basket
	public Manager manager;

	public float vacuum = 2f;										//How wide is player's vacuum trigger area in front of car. [min=2; max=8]
	public Axis modelForwardDirection = Axis.Z;						//Which axis of the 3D model child points forward
	
	[HideInInspector]
	public bool doHandBrake;										//To check if player is pressing hand brake right now
	
	//--AI
	public bool hasBall;											//To check if player currently has the ball
	bool canShoot;													//To check if player is allowed to shoot the ball. (takes some time just to prevent accidental self-catches)
	float lastGrounded;												//Used to check if being stuck for a certain time and reset player position
	
	[HideInInspector]
	public Inventory inventory;

	Texture2D tex;
	Transform shadow;												//Reference to blob shadow game object

	Quaternion initialRotation;

	Material modelMaterial;
	
	Transform t;
	Rigidbody rigid;
	float steerMaxTurn=30;											//How much wheels turn at max
	float rpm = 1000;
	float mass;
	float steerAngle;
	float force;
	float speed;
	WheelFrictionCurve frictionForwardFront;						//Wheel collider front/rear forward friction curve
	WheelFrictionCurve frictionForward;								//Wheel collider side forward friction curve
	WheelFrictionCurve frictionSideways;							//Wheel collider front/rear sideways friction curve
	WheelFrictionCurve frictionSidewaysFront;						//Wheel collider side sideways friction curve
	WheelFrictionCurve frictionForwardHandBrake;					//Wheel collider front/rear forward friction curve during hand brake on
	WheelFrictionCurve frictionSidewaysHandBrake;					//Wheel collider side sideways friction curve during hand brake on
	GameObject leftSkid, rightSkid;									//Spawned skids
	Transform skids;												//Parent to be hold skid prefabs
	Transform basket;												//Reference to basket game object containing vacuum and collision points
	
	[HideInInspector]
	public float successScore;

	public bool isHero;
	Transform model;
	
	[HideInInspector]
	public float lastBallCatch;
	
    bool nameDestroyed;

	void Start () {
		CarSetup();
	}
	
	/// <summary>
	/// Order matters: inventory must be fetched before SetCarData, which indexes the car list by
	/// inventory.carNo.
	/// </summary>
	void CarSetup(){
		inventory = GetComponent<Inventory>();
		SetCarData();
		//Set basic wheel collider friction curves
		//Front/rear curve
		frictionForwardFront = new WheelFrictionCurve();
		frictionForwardFront.extremumSlip = 1f;
		frictionForwardFront.extremumValue = 1000f;
		frictionForwardFront.asymptoteSlip = 2f;
		frictionForwardFront.asymptoteValue = 1000f;
		// Front wheels get 1.5 times the rear stiffness, so with frontFriction 1 the front grips
		// at 1.5 and the rear at 1.
		frictionForwardFront.stiffness = frontFriction*1.5f;

		//Side wheel curve
		frictionSidewaysFront = new WheelFrictionCurve();
		frictionSidewaysFront.extremumSlip = 1f;
		frictionSidewaysFront.extremumValue = 1000f;
		frictionSidewaysFront.asymptoteSlip = 2f;
		frictionSidewaysFront.asymptoteValue = 100f;
		frictionSidewaysFront.stiffness = sideFriction*1.5f;
		//Front/rear curve
		frictionForward = new WheelFrictionCurve();
		frictionForward.extremumSlip = 1f;
		frictionForward.extremumValue = 1000f;
		frictionForward.asymptoteSlip = 2f;
		frictionForward.asymptoteValue = 1000f;
		frictionForward.stiffness = frontFriction;

		//Side wheel curve
		frictionSideways = new WheelFrictionCurve();
		frictionSideways.extremumSlip = 1f;
		frictionSideways.extremumValue = 1000f;
		frictionSideways.asymptoteSlip = 2f;
		frictionSideways.asymptoteValue = 100f;
		frictionSideways.stiffness = sideFriction;
		
		//Hand break curves
		frictionForwardHandBrake = new WheelFrictionCurve();
		frictionForwardHandBrake.extremumSlip = 1f;
		frictionForwardHandBrake.extremumValue = 1000f;
		frictionForwardHandBrake.asymptoteSlip = 2f;
		frictionForwardHandBrake.asymptoteValue = 1000f;
		frictionForwardHandBrake.stiffness = 0.3f;

		frictionSidewaysHandBrake = new WheelFrictionCurve();
		frictionSidewaysHandBrake.extremumSlip = 1f;
		frictionSidewaysHandBrake.extremumValue = 1000f;
		frictionSidewaysHandBrake.asymptoteSlip = 2f;
		frictionSidewaysHandBrake.asymptoteValue = 100f;
		// Zero sideways stiffness lets the rear slide freely while the hand brake is held.
		frictionSidewaysHandBrake.stiffness = 0f;
		
		//Set wheel colliders friction curves
		FrontLeftWheel.forwardFriction = frictionForwardFront;
		FrontRightWheel.forwardFriction = frictionForwardFront;
		RearLeftWheel.forwardFriction = frictionForward;
		RearRightWheel.forwardFriction = frictionForward;

		FrontLeftWheel.sidewaysFriction = frictionSidewaysFront;
		FrontRightWheel.sidewaysFriction = frictionSidewaysFront;
		RearLeftWheel.sidewaysFriction = frictionSideways;
		RearRightWheel.sidewaysFriction = frictionSideways;
		
		//Mass
		rigidbody.mass = mass;
		rigid = rigidbody;
		rigid.centerOfMass = centerOfMass;
		
		// Each wheel collider must have its visual hub as child 0, or wheel spin and skid
		// placement go to the wrong object.
		FrontLeftWheelTransform = FrontLeftWheel.transform.GetChild(0);
		FrontRightWheelTransform = FrontRightWheel.transform.GetChild(0);
		RearLeftWheelTransform = RearLeftWheel.transform.GetChild(0);
		RearRightWheelTransform = RearRightWheel.transform.GetChild(0);
		
		t = transform;
		model = t.FindChild("Model");
		modelMaterial = model.renderer.material;
		
		shadow = t.FindChild("Shadow");
		basket = t.FindChild("Basket");
		((SphereCollider)basket.collider).radius = vacuum;
		
		lastGrounded = Time.time;
		initialRotation = model.localRotation;
		
		if (Manager.currentLevel.gameMode == Level.GameModes.STORY){
			t.FindChild("Name").GetComponent<TextMesh>().text = nickName;
		} else {
			t.FindChild("Name").GetComponent<TextMesh>().text = string.Empty;
		}
		if (inventory.groupNo == 0){
			t.FindChild("Name").GetComponent<TextMesh>().color = new Color(1,1,0);
		} else {
			t.FindChild("Name").GetComponent<TextMesh>().color = new Color(1,1,1);
		}
		skids = GameObject.Find("Skids").transform;
	}

	void Update () {
		if (model){
			// Throttle is dropped when fewer than three wheels have touched ground in the last 0.1
			// seconds, so an airborne car cannot accelerate.
			if (Time.time > lastGrounded + 0.1f) throttle = 0;
			//Handle steering
			TurnSteering();
			//Handle torque forces
			ApplyForce();
			//Rotate and turn wheel 3D game objects and handle ball and reset state
			UpdateCarVisuals();
			EngineSound();
			if (hasBall) successScore += Time.deltaTime;
			
			// Runs once, after the first frame in which the game is not over; the name label then
			// disappears 6 seconds later.
			if (!nameDestroyed && manager.gameOver == false){
				nameDestroyed =true;
				Destroy(t.FindChild("Name").gameObject, 6);
			}
		}
	}
	
	void SetCarData(){
		TextAsset carsData = Resources.Load<TextAsset>("Data/Cars");
		XmlDocument xml = new XmlDocument();
		xml.LoadXml(carsData.ToString());
		XmlNode node = xml.DocumentElement.ChildNodes[inventory.carNo];
		// Data speed is divided by 5 and capped by the Inspector maxSpeed, then kept within 10 to
		// 45; speed 200 with maxSpeed 30 gives 30, speed 100 gives 20.
		maxSpeed = Mathf.Clamp(Mathf.Min(maxSpeed, int.Parse(node.SelectSingleNode("speed").InnerText)/5f),10f, 45f);
		power = Mathf.Clamp(int.Parse(node.SelectSingleNode("power").InnerText), 170,350);
		// Mass is half the listed weight, so weight 1400 gives a rigidbody mass of 700.
		mass = int.Parse(node.SelectSingleNode("weight").InnerText)/2f;
		
		// Any other trans value leaves forceType at its Inspector setting.
		switch(node.SelectSingleNode("trans").InnerText){
		case "AWD": forceType = ForceTypes.ALLWHEEL;
			break;
		case "FRONT": forceType = ForceTypes.FRONT;
			break;
		case "REAR": forceType = ForceTypes.REAR;
			break;
		}
		
		// Listed vacuum 6.8 gives a radius of 4; results are kept within 2 to 8.
		vacuum = Mathf.Clamp(float.Parse(node.SelectSingleNode("vacuum").InnerText, CultureInfo.InvariantCulture)/1.7f, 2f, 8f);
	}
	
	public void HandBrake(bool brake){
		doHandBrake = brake;
		if (brake){
			// Hand braking bleeds engine rpm by 100 per call, never below 1000.
			rpm=Mathf.Max(1000, rpm-100);
			RearLeftWheel.brakeTorque = 7000;
			RearRightWheel.brakeTorque = 7000;
		} else {
			// Releasing the brake with no throttle leaves a light 200 brake on all wheels so the
			// car coasts to a halt instead of rolling forever.
			if (throttle == 0){
				RearLeftWheel.brakeTorque = 200;
				RearRightWheel.brakeTorque = 200;
				FrontLeftWheel.brakeTorque = 200;
				FrontRightWheel.brakeTorque = 200;
			} else {
				RearLeftWheel.brakeTorque = 0;
				RearRightWheel.brakeTorque = 0;
				FrontLeftWheel.brakeTorque = 0;
				FrontRightWheel.brakeTorque = 0;
			}
		}
	}
	
	void ResetBasket(){
		manager.DropBall(t);
		canShoot = false;
		hasBall = false;
		
		basket.GetChild(0).FindChild("Ball").gameObject.SetActive(false);
		basket.SendMessage("Reset");
		
		if (isHero && manager.GetLevelBalls() > 0){
			manager.ballFollower.gameObject.SetActive(true);
		}
		if (isHero){
			manager.HideShoot();
		}
	}
	
	public void ThrowBall(){
		// Requires both the shoot delay to have passed and the carried ball to be visible, so a
		// throw can only happen once per catch.
		if (canShoot && basket.GetChild(0).FindChild("Ball").gameObject.activeSelf){
			float dist = 10000;
			int count = 0;
			Vector3 rootPos = basket.GetChild(0).position;
			// Picks the target nearest to a point 1 unit above the basket root; count stays 0 if
			// targets is empty, so at least one target is expected.
			for (int nr = 0; nr < Manager.me.targets.Length; nr++){
				float remDist = (rootPos+Vector3.up- Manager.me.targets[nr].position).magnitude;
				if (remDist < dist){
					dist = remDist;
					count = nr;
				}
			}
			
			GameObject ball = manager.CreateBall(rootPos+Vector3.up*0.1f);

			if (ball){
				ball.GetComponent<BallInfo>().shooter = gameObject;
				ball.GetComponent<BallInfo>().distance = dist;

				Vector3 dir = Manager.me.targets[count].position-(rootPos+Vector3.up*0.1f);
				Vector3 normDir = dir.normalized;
				float mag = dir.magnitude;
				// Vertical pull grows with distance to give a higher arc: at 50 units away the y
				// component is scaled by 6 against 1 for x and z, then all by 37.
				Vector3 force = new Vector3(dir.x, dir.y*(5f+mag/50f), dir.z)*37f;
								
				ball.rigidbody.AddForce(force);
				ball.rigidbody.AddTorque(UnityEngine.Random.Range(-100,100),0,UnityEngine.Random.Range(-100,100));
			}
			
			// The basket is reset even when no ball could be created, so the carried ball is
			// always given up.
			ResetBasket();
			manager.ReTargetAI(t);
		}
	}
	
	void FixedUpdate(){
		if (model){
			Vector3 vel = rigid.velocity;
			speed = vel.magnitude;
			
			//Max speed
			float ms = maxSpeed-(hasBall?maxSpeed*ballSpeedDrop/100f:0);
			if (speed > ms) {
				rigid.velocity = vel.normalized*ms;
				speed = ms;
			}
			
			float torque = Mathf.Max(RearLeftWheel.motorTorque, FrontLeftWheel.motorTorque );

			// The brake value is computed but only tilt and roll drive the body lean below.
			float brake = Mathf.Max(RearLeftWheel.brakeTorque, FrontLeftWheel.brakeTorque)* Mathf.Sign(-torque);
			// Body pitches back in proportion to speed times torque, so a fast car under full
			// torque leans visibly while an idle one stays level.
			float tilt = -rigid.velocity.magnitude*torque/30000;
			float roll = -rigid.angularVelocity.y*3;
			// Axis.X is not handled, so a model facing X keeps its rest rotation.
			switch (modelForwardDirection){
			case Axis.Z:
				model.localRotation = initialRotation*Quaternion.Euler(tilt, 0, -roll);
				break;
			case Axis.Y:
				model.localRotation = initialRotation*Quaternion.Euler(tilt, roll, 0);
				break;
			}
		}
	}
	
	void UpdateCarVisuals(){
		//Rotate 3D model hub game objects
		FrontLeftWheelTransform.Rotate(FrontLeftWheel.rpm *60* Time.deltaTime, 0, 0, Space.Self);
		FrontRightWheelTransform.Rotate(FrontRightWheel.rpm * 60 * Time.deltaTime, 0, 0, Space.Self);
		RearLeftWheelTransform.Rotate(RearLeftWheel.rpm * 60 * Time.deltaTime, 0, 0, Space.Self);
		RearRightWheelTransform.Rotate(RearRightWheel.rpm * 60 * Time.deltaTime, 0, 0, Space.Self);

		if (RearLeftWheelTransform2){
			RearLeftWheelTransform2.rotation = RearLeftWheelTransform.rotation;
		}
		if (RearRightWheelTransform2){
			RearRightWheelTransform2.rotation= RearRightWheelTransform.rotation;
		}
		
		//Turn Wheels
		FrontLeftWheel.transform.localRotation = Quaternion.Euler(0, steerAngle, 0);
		// The right front wheel is turned 180 degrees so its mirrored model faces outward.
		FrontRightWheel.transform.localRotation = Quaternion.Euler(0, 180+steerAngle, 0);
		
		RaycastHit hit;
		// Layer mask 256 limits the ray to layer 8; the hit surface's lightmap tints the car so it
		// darkens in baked shadow.
		if (Physics.Raycast(t.position+Vector3.up*2, Vector3.down+Vector3.back*0.1f, out hit, 50, 256)){
			Renderer objRen = hit.collider.renderer;
			if (objRen != null) {
			
				// Indexes 254 and 255 mean no lightmap in Unity, so those surfaces are skipped.
				if (objRen.lightmapIndex <=253) {
					try {
					// The lightmap texture is read once and reused for the rest of play, even if
					// the car later drives onto a surface using another lightmap.
					if (tex == null){
						LightmapData lightmapData = LightmapSettings.lightmaps[objRen.lightmapIndex];
		                tex = lightmapData.lightmapFar;
					}
	                Vector2 pixelUVCoord = hit.lightmapCoord;
	                Color col = tex.GetPixelBilinear(pixelUVCoord.x, pixelUVCoord.y);
	                // Darkness is the lightmap grey over 0.8 plus 0.1, capped at 1: a grey of 0.4
	                // gives 0.6.
	                float darken = Mathf.Min(1,col.grayscale/0.8f+0.1f);
	                modelMaterial.color = Color.Lerp(modelMaterial.color, new Color(darken, darken, darken), 0.05f*Time.deltaTime*100);
					} catch {
						
					}
				}
			}
			
		}
		
		bool oldCanShoot = canShoot;
		canShoot = Time.time >= lastBallCatch+Manager.shootDelay;
		// Fires only on the frame canShoot becomes true while holding the ball, so the shoot
		// prompt is sent once per catch.
		if (canShoot == true && hasBall == true && canShoot != oldCanShoot){
			basket.SendMessage("ShootAvailable");
			if (isHero) manager.ShowShoot();
		}
		
		oldCanShoot = canShoot;
		// A ball held more than 10 seconds past the shoot delay is dropped automatically.
		if (canShoot == true && hasBall == true && Time.time > lastBallCatch+Manager.shootDelay+10f){
			DropBall();
		} 
		
		if (isHero){
			if(Physics.Raycast(t.position+Vector3.up*0.1f, Vector3.down, out hit, 100, 256)){
				// Slow motion runs only while the hero is over 4 units above ground and moving
				// faster than 10.
				if (t.position.y-hit.point.y > 4f){
					if (rigid.velocity.magnitude > 10){
						Manager.me.SlowMotion();
					} else {
						Manager.me.NormalMotion();
					}
				} else {
					Manager.me.NormalMotion();
				}
			} else {
				Manager.me.NormalMotion();
			}
			
		}
		
		// Stuck detection is paused when the game is over; otherwise lastGrounded advances only
		// while three or more wheels touch ground.
		if (manager.gameOver){
			lastGrounded  = Time.time;
		} else if (Time.time > lastGrounded+0.0001f &&
		    ((FrontLeftWheel.isGrounded?1:0)+
		 (FrontRightWheel.isGrounded?1:0)+
		 (RearLeftWheel.isGrounded?1:0)+
		 (RearRightWheel.isGrounded?1:0)
		 ) > 2){
			lastGrounded  = Time.time;
		}
		
		Vector3 pos = t.position;
		// Respawn when off the ground for 4 seconds while nearly still, or when fallen below 0.5
		// outside the play area box.
		if ((Time.time > lastGrounded + 4f && (rigid.velocity.magnitude < 1 && rigid.angularVelocity.magnitude < 1)) || (pos.y <0.5f && (pos.z> 21f || pos.z < -52f || pos.x > 43f || pos.x < -48f))){
			DropBall();
			lastGrounded = Time.time;
			t.position = manager.ballZeroPos.position;
			t.rotation = Quaternion.identity;
			rigid.velocity = Vector3.zero;
			rigid.angularVelocity = Vector3.zero;
			
			// Calling SlowMotion then NormalMotion resets the hero's time scale after a respawn.
			if (isHero){
				Manager.me.SlowMotion();
				Manager.me.NormalMotion();
			}
		}
	}
	
	void ApplyForce(){
		// Rpm climbs with throttle and falls with steering, dropping 25 per frame at zero throttle
		// and no steering, kept within 1000 to 9000.
		rpm=Mathf.Clamp(rpm+((throttle+-Mathf.Abs(horizontal*0.2f)-0.5f)*50), 1000, 9000);
		if (throttle < 0) rpm=rpm%1999;
		// At the 9000 cap rpm wobbles by 200 to make the engine note waver.
		if (rpm == 9000) rpm = 9000+Mathf.Sin(Time.time*2)*200;
		// Force eases toward throttle by 5 percent per frame at 100 frames per second rather than
		// jumping.
		force = Mathf.Lerp(force, throttle, 0.05f*Time.deltaTime*100);
		
		//Front/rear wheel/wheels drive
		if (forceType == ForceTypes.ALLWHEEL || forceType == ForceTypes.FRONT || forceType == ForceTypes.REAR){
			// Front wheels always get torque; rear-drive cars still get half on the front. Right
			// wheels are negated because their colliders are turned 180 degrees.
			if (forceType == ForceTypes.REAR){
				// Steering shifts torque between sides by up to 30 percent to help the car turn.
				FrontLeftWheel.motorTorque = power*force*5*(1+horizontal*0.3f);
				FrontRightWheel.motorTorque = -power*force*5*(1-horizontal*0.3f);
			} else {
				FrontLeftWheel.motorTorque = power*force*10*(1+horizontal*0.3f);
				FrontRightWheel.motorTorque = -power*force*10*(1-horizontal*0.3f);
			}
		}
		
		//All wheel or rear wheel drive
		if (forceType == ForceTypes.ALLWHEEL || forceType == ForceTypes.REAR){
			RearLeftWheel.motorTorque = power*force*10*(1+horizontal*0.3f);
			RearRightWheel.motorTorque = -power*force*10*(1-horizontal*0.3f);
		}
		
		//Is player spinning
		spinning = false;
		WheelHit hit;
		RearLeftWheel.GetGroundHit(out hit);
		// Slip over 10 sideways or 8 forward on either rear wheel counts as spinning.
		if(Mathf.Abs(hit.sidewaysSlip)>10 || Mathf.Abs(hit.forwardSlip)>8)spinning=true;
		RearRightWheel.GetGroundHit(out hit);
		if(Mathf.Abs(hit.sidewaysSlip)>10 || Mathf.Abs(hit.forwardSlip)>8)spinning=true;
		
		//Show/hide skid mark prefabs based on spinning
		if (spinning == true) {
			if (!leftSkid) {
				leftSkid = Instantiate(skidMark) as GameObject;
				leftSkid.transform.parent = RearLeftWheelTransform.parent;
				leftSkid.transform.localPosition = RearLeftWheel.radius*0.9f*Vector3.down;
				leftSkid.transform.localRotation = Quaternion.identity;
				rightSkid = Instantiate(skidMark) as GameObject;
				rightSkid.transform.parent = RearRightWheelTransform.parent;
				rightSkid.transform.localPosition = RearRightWheel.radius*0.9f*Vector3.down;
				rightSkid.transform.localRotation = Quaternion.identity;
			}
		} else {
			// Skid marks are moved off the car so they stay on the ground, then removed after 4
			// seconds.
			if (leftSkid) {
				leftSkid.transform.parent = skids;
				Destroy(leftSkid, 4);
				leftSkid = null;
				rightSkid.transform.parent = skids;
				Destroy(rightSkid, 4);
				rightSkid = null;
			}
		}
	}
	
	void TurnSteering(){
		// Steering lock shrinks above speed 30: at 60 the wheels turn at most 15 degrees, and
		// never below 30 percent of the 30 degree maximum.
		steerAngle = Mathf.LerpAngle(steerAngle, steerMaxTurn*Mathf.Clamp((30/Mathf.Max(1,rigid.velocity.magnitude)),0.3f, 1f)*horizontal, 0.05f*Time.deltaTime*100);
	}
	
	void EngineSound(){
		if (audio && isHero)	{
			if (Time.timeScale < 0.3f){
				brakeSound.Pause();
				audio.pitch = 0.01f;
			} else {
				// Pitch rises with speed and with rpm within each 2000 band, starting from 0.15.
				float pitch = 0.15f + (rpm%2000)/10000*speed/maxSpeed;
				audio.pitch = pitch;
				if (spinning == true) {
					if (brakeSound.isPlaying == false)brakeSound.Play();
				} else {
					if (brakeSound.isPlaying == true)brakeSound.Pause();
				}
			}
		}
	}
	
	public void BasketIn(Transform basket, BallInfo ballInfo){
		Destroy(Instantiate(basketEffect, basket.position, Quaternion.Euler(-90, 0, 0)), 4);
		
		// Throws from farther than 18 score 3, others 2; successScore gets four times that.
		int score = ballInfo.distance > 18? 3: 2;
		inventory.score+=score;
		manager.UpdateUI(inventory, false);

		successScore += (ballInfo.distance > 18? 3: 2)*4;
		
		manager.CreateCounter(basket.position, "+"+score.ToString(), Color.yellow);
	}
	
	public void DropMine(){
		RaycastHit hit;
		if (inventory.mines > 0 && Physics.Raycast(t.position+Vector3.up*0.3f, Vector3.down, out hit, 3, 256)){
			inventory.mines--;
			
			Transform instMine = manager.CreateMine();
			instMine.position = hit.point;
			// Aligns the mine's up vector with the ground normal before turning it to the car's
			// heading.
			instMine.up -= instMine.up - hit.normal;
			instMine.Rotate(0, t.eulerAngles.y+90, 0);
			manager.UpdateUI(inventory, false);
		}
	}
	
	public void LaunchMissile(){
		if (inventory.missiles >0){
			inventory.missiles--;
			
			Transform instMissile = manager.CreateMissile();
			Transform hole = t.FindChild("MissileHole");
			instMissile.parent = hole;
			instMissile.position = hole.position;
			instMissile.rotation = hole.rotation;
			
			// Missiles prefer a ball carrier from the other group and fall back to the nearest
			// enemy.
			Transform playerWithBall = manager.RandomPlayerHavingBall(inventory.groupNo);
			if (playerWithBall){
				instMissile.GetComponent<Missile>().target = playerWithBall;
			} else {
				instMissile.GetComponent<Missile>().target = manager.FindClosestEnemy(t, true);
			}
			manager.UpdateUI(inventory, false);
		}
	}
	
	void OnCollisionEnter(Collision col){
		Rigidbody enemyRigid = col.collider.GetComponentInParent<Rigidbody>();
		if (enemyRigid && !col.collider.CompareTag("Ball")){
			float diff =(rigid.velocity-enemyRigid.velocity).magnitude;
			// A hit from any rigidbody other than the ball with relative speed over 5 knocks the
			// ball loose, but not within 2 seconds of catching it.
			if (Time.time > lastBallCatch+2f && diff > 5)DropBall();
		}
	}
	
	void OnTriggerEnter(Collider col) {
	    // Skittles and pedestrians are ignored for the first 2 seconds of an objective.
	    if (Time.time > manager.objectiveStarted + 2) {
	        if (col.collider.CompareTag("Skittle"))
	        {

	            Rigidbody colRigid = col.collider.GetComponentInParent<Rigidbody>();
	            // A skittle counts only while it has no rigidbody, so each is scored once.
	            if (!colRigid)
	            {
	                colRigid = col.gameObject.AddComponent<Rigidbody>();
	                colRigid.angularDrag = 0;
	                colRigid.drag = 0;
	                colRigid.centerOfMass = new Vector3(0, 0, 0.5f);

	                col.GetComponent<MeshCollider>().enabled = true;
	                colRigid.AddForceAtPosition(rigid.velocity, col.transform.position + Vector3.up*2, ForceMode.VelocityChange);
	                col.gameObject.layer = 15;
	                col.transform.FindChild("Halo").gameObject.SetActive(false);
	                col.gameObject.AddComponent<DestroyVacuumed>();
	                if (Statics.soundfx) col.gameObject.GetComponent<AudioSource>().Play();
	                successScore += 2f*manager.skitMult;
	                inventory.drops++;
	                col.transform.parent = null;
	                // Only the trigger collider is destroyed; the transform is still valid for the
	                // counter below.
	                Destroy(col);

	                manager.CheckTargetCompletion();
	                if (isHero) manager.CreateCounter(col.transform.position, inventory.drops.ToString(), Color.white);
	            }
	        }
	        else if (col.collider.CompareTag("Pedestrian"))
	        {
	            Transform ped = col.transform.parent;
	            col.transform.parent.gameObject.AddComponent<DestroyVacuumed>();
	          
	            col.transform.LookAt(t.position);
	            ped.localRotation = Quaternion.Euler(0, col.transform.localEulerAngles.y, 0);
	            // Clearing the tag stops the same pedestrian from scoring again.
	            col.tag = "Untagged";

	            ped.animation.Play("PedestrianDie", PlayMode.StopAll);

	            if (Statics.soundfx) ped.GetComponent<AudioSource>().Play();

	            successScore += 5f*manager.pedMult;
	            inventory.hits++;
	            col.transform.parent.parent = null;
	            Destroy(col);

	            manager.CheckTargetCompletion();
	            if (isHero) manager.CreateCounter(col.transform.position, inventory.hits.ToString(), Color.red);
	        }
	    }
	}

	
	void CatchTheBall(){
		// Catching is skipped if the manager already lists this car as holding a ball.
		if(manager.IsPlayerHavingBall(t) == false){
			manager.HandleBall(t);
			lastBallCatch = Time.time;
			hasBall = true;
			canShoot = false;	
			manager.SetNewCurrentBall();
			successScore += 4;
			if (isHero)manager.ballFollower.gameObject.SetActive(false);
		}
	}
	
	void DropBall(){
		// Does nothing when no ball is carried, so it is safe to call from several places each
		// frame.
		if (basket.GetChild(0).FindChild("Ball").gameObject.activeSelf){
			lastBallCatch = Time.time;
			GameObject ball = manager.CreateBall(basket.GetChild(0).position+Vector3.up);
			// The released ball gets an upward push so it pops out above the car.
			if (ball)ball.rigidbody.AddForce(0,500,0);
			
			// Losing the ball costs 3 success points.
			successScore -= 3f;
			ResetBasket();
			manager.ReTargetAI(t);
		}
	}
}

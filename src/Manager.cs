/*
 * Runs one match scene: Awake reads the level chosen earlier through the static currentLevel,
 * finds the scene's spawn slots, shooting areas and targets, then spawns the player's car, any AI
 * competitors, skittles, pedestrians and balls, and sets weather and UI. Each frame, Update eases
 * Time.timeScale toward the slow-motion and pause targets, tunes the follow camera, counts down
 * the timers and aims the player's direction marker at a ball or a ball holder. Cars report ball
 * pickups and drops to it, and UpdateUI and UpdateTime both call CheckTargetCompletion, which ends
 * the level or, in arcade mode, swaps in a random objective. Level.LoadLevel and
 * Level.GetLevelWeights are given this component, and the private handlers LevelLoaded and
 * LevelWeightsReceived take in the loaded level and the weight list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Manager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake only when currentLevel is non-null, so when Awake sends the player to the menu
    /// it keeps whatever value it had before.
    /// </summary>
    static public Manager me;

    public Transform gasPedal;
    public Transform brakePedal;
    public Transform handBrake;
    public Transform steer;

    public Animation shoot;
    public Animation missile;
    public Animation mine;

    public Animation left;
    public Animation right;

    public AudioSource golds;
    public AudioSource blops;
    public AudioSource fails;
	
    /// <summary>
    /// Index 0 is the player's car and entries 1..n are AI competitors in currentLevel.competitors
    /// order. SetLevelData rebuilds the array, and UpdateUI shows entry i in the UI child named
    /// i+1.
    /// </summary>
    public Transform[] allPlayers;

    public GameObject ballPrefab;
    public GameObject minePrefab;
    public GameObject skittlePrefab;
    public GameObject pedestrianPrefab;
    public GameObject explosionPrefab;
    public GameObject missilePrefab;

    public GameObject vacuumEffect;
    
    /// <summary>
    /// Being static, it survives scene loads; Awake leaves for the menu when it is null, and
    /// LevelLoaded replaces it with each newly loaded level.
    /// </summary>
    public static Level currentLevel;

    [HideInInspector]
    public Transform currentBall;

    public CameraModes cameraMode;
    public bool autoThrottle;
    public bool showSlowMotions;
    public PlayerControl.ControlMode controlMode;
    public int gameTime = 180;

    /// <summary>
    /// Target that Update lerps Time.timeScale toward: 1 normally and 0.3 during slow motion,
    /// multiplied by pauseScale.
    /// </summary>
    private float toTimeScale = 1;
    
    public SmoothFollow camFollowScript;
    public Transform UI;
    public Transform buttons;
	
    public Camera guiCam;
    public Camera gameCam;
	
    /// <summary>
    /// skitMult and pedMult are +1 when the level has a negative DROP or HIT target respectively,
    /// otherwise -1; SetLevelData only sets them when the level has skittles or pedestrians.
    /// </summary>
    [HideInInspector]
    public float skitMult;
    public float pedMult;

    public Shader[] TreeShaders;

    [HideInInspector]
    public Transform sunLight;

    [HideInInspector]
    public Transform[] targets;
    [HideInInspector]
    public Transform ballZeroPos;
    Transform[] shootingAreas;
    Transform[] slots;

    /// <summary>
    /// Cars currently holding a ball. HandleBall adds without duplicates, DropBall removes, and the
    /// list is cleared whenever a level or objective ends or is rebuilt.
    /// </summary>
    private List<Transform> whoHasTheBall = new List<Transform>();

    Material menuButton;
    Material cameraButton;

    Transform gameCamTransform;
    /// <summary>
    /// Starts at (0,0), so Update sees a size change on the first frame and runs ArrangeScreen once
    /// before any real resize.
    /// </summary>
    Vector2 resolution = new Vector2();

    Transform balls;
    public Transform ballFollower;
    public static int levelNo = 1;

    float gameStarted;
    /// <summary>
    /// Starting at -1 lets the first UpdateTime call pass its 0.25 second throttle at once.
    /// </summary>
    float lastTimeUpdate = -1;
    public float objectiveStarted;
    public int objectiveTime;
    float lastSlowMotion;
    /// <summary>
    /// 0 while paused and 1 otherwise; it multiplies toTimeScale, so pausing slows time gradually
    /// through the lerp in Update.
    /// </summary>
    float pauseScale = 1;

    public TextMesh timeText;
    public TextMesh objTimeText;
    public TextMesh totalScoreText;

    int totalScore;
    /// <summary>
    /// Set by GameOver and read by Continue to choose between resuming play, loading the next level
    /// and retrying the same one.
    /// </summary>
    bool isWin;
    bool isLose;

    /// <summary>
    /// Last arcade objective number; GetRandomObjective never picks the same one twice in a row. It
    /// starts at 0, and objective numbers start at 1.
    /// </summary>
    int lastObjective;
    float lastInterstitialShow;

    /// <summary>
    /// Starts true, so timers and target checks stay off behind the opening popup until Continue or
    /// SetLevelAsync clears it.
    /// </summary>
    public bool gameOver = true;
    /// <summary>
    /// True from GetRandomObjective until SetLevelAsync finishes, so a target reached again while
    /// the next objective loads is not rewarded twice.
    /// </summary>
    bool loadingObjective;

    public GameObject rain;
    public GameObject snow;
    public GameObject counterPrefab;

    public Transform menuButtonTransform;
    public Transform cameraButtonTransform;

    /// <summary>
    /// Level the scene started with: "restart" reloads it, and LevelLoaded checks its mode to
    /// decide between swapping objectives in place and loading new scenes.
    /// </summary>
    Level resetLevel;

    /// <summary>
    /// Filled by LevelWeightsReceived. GetRandomObjective picks entries uniformly, so an objective
    /// that appears in more entries is picked more often.
    /// </summary>
    private ArrayList levelWeights;

    /// <summary>
    /// Static copy of the current level's shootDelay, refreshed in every SetLevelData call.
    /// </summary>
    public static float shootDelay = 6;
    /// <summary>
    /// Ball holder that the direction marker points at when there is no currentBall; HandleBall and
    /// DropBall clear it so BallCalculations picks again.
    /// </summary>
    Transform followMe;

    void Awake()
    {
        // With no level chosen there is nothing to build, so the menu scene is loaded instead.
        if (currentLevel == null)
        {
            GoToMenu();
        }
        else
        {
            lastInterstitialShow = Time.time;
            resetLevel = currentLevel;
            // Must run before SetLevelData, which spawns cars at slots and balls around
            // ballZeroPos.
            ReferenceLevelObjects();

            me = this;

            // The ball parent must be known before SetLevelData reaches CreateBalls and before any
            // ball lookups.
            balls = GameObject.Find("Balls").transform;

			Screen.orientation = ScreenOrientation.AutoRotation;
			
			// Auto throttle defaults to off and slow motion to on when the keys were never saved.
			autoThrottle = PlayerPrefs.GetInt("Auto", 0) == 1;
            showSlowMotions = PlayerPrefs.GetInt("SlowMotion", 1) == 1;

            // Control method defaults to buttons; camera mode 0 is FAR.
            controlMode = (PlayerControl.ControlMode)PlayerPrefs.GetInt("ControlMethod", (int)PlayerControl.ControlMode.BUTTONS);
            cameraMode = (CameraModes)PlayerPrefs.GetInt("CameraMode", 0);

            // false selects full setup: popup texts, the player's car and gameTime taken from the
            // level's duration.
            SetLevelData(false);

            gameStarted = Time.time;
            gameCamTransform = gameCam.transform;

            UpdateUI(null, true);

            // Fills the timer texts once, since Update only calls UpdateTime while gameOver is
            // false.
            UpdateTime();

            if (GameObject.Find("Music"))
                GameObject.Find("Music").GetComponent<AudioSource>().volume = 0.4f;

            // The game opens behind the level popup with gameOver still true; the "start" click
            // goes through Continue.
            UI.FindChild("Popup").gameObject.SetActive(true);

            // Renderer.material gives each button its own material instance, so the texture offset
            // changes in the button handlers affect only that button.
            menuButton = menuButtonTransform.renderer.material;
            cameraButton = cameraButtonTransform.renderer.material;

            SetWeatherConditions();
            
			// Loads the arcade objective weights that GetRandomObjective draws from.
			Level.GetLevelWeights(this, "Data/Arcade", 1, 1);
        }
    }

    public int GetLevelBalls()
    {

        return currentLevel.ballCount;

    }

    /// <summary>
    /// Hands existing balls to DestroyVacuumed, then spawns currentLevel.ballCount inactive balls
    /// around ballZeroPos; ReleaseBalls activates them later.
    /// </summary>
    private void CreateBalls()
    {
         for (int i=0; i<balls.childCount; i++)
         {
             VacuumDestroy(balls.GetChild(i));
         }


         // A single ball sits exactly on ballZeroPos; with ballCount 0 the loop below spawns
         // nothing.
         if (currentLevel.ballCount == 1)
         {
             GameObject one = CreateBall(ballZeroPos.position);
             one.SetActive(false);
         }
         else
         {
             for (int k = 0; k < currentLevel.ballCount; k++)
             {
                 // Balls are spread evenly around the Y axis. With 4 balls the angles are 0, 90,
                 // 180 and 270 degrees; Vector3.one*4 is (4,4,4), so each ball ends about 5.66
                 // units out horizontally and 4 units up.
                 GameObject ballInstance = CreateBall(ballZeroPos.position + Quaternion.Euler(0, k * 360f / currentLevel.ballCount, 0) * Vector3.one * 4f);
                 ballInstance.SetActive(false);
             }
         }
    }

    /// <summary>
    /// Needs an object named FakeLight and objects tagged BallZero and Slot; if one is missing,
    /// reading .transform throws and setup stops.
    /// </summary>
    private void ReferenceLevelObjects()
    {
        sunLight = GameObject.Find("FakeLight").transform;
        ballZeroPos = GameObject.FindGameObjectWithTag("BallZero").transform;

        Transform slotHolder = GameObject.FindGameObjectWithTag("Slot").transform;
        // Slot children keep their hierarchy order: slot 0 takes the player and slot i takes
        // competitor i, so the holder needs at least one more child than the level has
        // competitors.
        slots = new Transform[slotHolder.childCount];
        for (int i = 0; i < slots.Length; i++)
        {
            slots[i] = slotHolder.GetChild(i);
        }

        GameObject[] areas = GameObject.FindGameObjectsWithTag("ShootingArea");
        shootingAreas = new Transform[areas.Length];
        for (int i = 0; i < areas.Length; i++)
        {
            shootingAreas[i] = areas[i].transform;
        }

        areas = GameObject.FindGameObjectsWithTag("Target");
        targets = new Transform[areas.Length];
        for (int i = 0; i < areas.Length; i++)
        {
            targets[i] = areas[i].transform;
        }
    }

    /// <summary>
    /// Puts the time scale back to 1 so a slowed or paused match does not carry into the next
    /// scene, and requests a bottom banner.
    /// </summary>
    void OnDestroy()
    {
        AdsManager.AdNetworkAction(AdsManager.AdTypes.BANNER, AdsManager.Networks.ADMOB, AdsManager.AdAction.REUQEST, AdsManager.BannerPosition.BOTTOM, true);
        Time.timeScale = 1;
    }

    /// <summary>
    /// Runs when the screen size changes: it records the new size, repositions every LocateOnScreen
    /// object, refreshes the PlayerControl view if one exists and requests a top banner.
    /// </summary>
    void ArrangeScreen()
    {
        resolution = new Vector2(Screen.width, Screen.height);

        for (int i = 0; i < LocateOnScreen.scaleableObjects.Count; i++)
        {
            LocateOnScreen.scaleableObjects[i].ReposYourSelf();
        }

        PlayerControl control = FindObjectOfType<PlayerControl>();
        if (control != null)
        {
            control.UpdateView();
        }
        AdsManager.AdNetworkAction(AdsManager.AdTypes.BANNER, AdsManager.Networks.ADMOB, AdsManager.AdAction.REUQEST, AdsManager.BannerPosition.TOP, true);
    }

    /// <summary>
    /// Removal is handed to the DestroyVacuumed component added here rather than done directly.
    /// </summary>
    private void VacuumDestroy(Transform self)
    {
        self.gameObject.AddComponent<DestroyVacuumed>();
    }

    /// <summary>
    /// When there are no balls, currentBall keeps its previous value.
    /// </summary>
    public void SetNewCurrentBall()
    {
        Transform selectedBall = null;

        if (balls.childCount > 0)
        {
            // Random.Range(0, n) returns 0..n-1, so any child can be chosen.
            selectedBall = balls.GetChild(Random.Range(0, balls.childCount));
        }

        if (selectedBall != null)
        {
            currentBall = selectedBall;
        }
    }

    public bool isThereAvailableBall()
    {
        return balls.childCount > 0;
    }

    /// <summary>
    /// Returns null when no balls exist.
    /// </summary>
    public Transform GetRandomBall()
    {
        Transform selectedBall = null;

        if (balls.childCount > 0)
        {
            // This uses the same index range as SetNewCurrentBall: 0..n-1 for n children.
            selectedBall = balls.GetChild(Random.Range(0, balls.childCount));
        }

        return selectedBall;
    }

    /// <summary>
    /// Clears the previous objective's skittles and pedestrians through DestroyVacuumed; needs
    /// objects named "Skittles" and "Pedesterians", spelled as here.
    /// </summary>
    private void DestroyOldGameObjects(){

        Transform skittles = GameObject.Find("Skittles").transform;

        for (int i = 0; i < skittles.childCount; i++)
        {
            VacuumDestroy(skittles.GetChild(i));
        }

        Transform pedestrians = GameObject.Find("Pedesterians").transform;

        for (int i = 0; i < pedestrians.childCount; i++)
        {
            VacuumDestroy(pedestrians.GetChild(i));
        }

        if (Statics.soundfx)
            blops.Play();
    }

    /// <summary>
    /// isObjective false is the first setup in a scene; true rebuilds the scene in place for a new
    /// arcade objective while keeping the player's car.
    /// </summary>
    void SetLevelData(bool isObjective)
    {
        if (currentLevel == null)
        {
            GoToMenu();
            return;
        }

        // A zero duration becomes 10000 seconds and the timer UI is hidden below; GameOver treats
        // a gameTime above 1000 as having no limit and uses the real play time instead.
        objectiveTime = currentLevel.duration == 0 ? 10000 : currentLevel.duration;
        objectiveStarted = Time.time;

        if (!isObjective)
        {
            UI.FindChild("Popup").FindChild("Header").GetComponent<TextMesh>().text = currentLevel.levelName;
            UI.FindChild("Popup").FindChild("LevelName").GetComponent<TextMesh>().text = currentLevel.levelInfo;
            UI.FindChild("Time").gameObject.SetActive(currentLevel.duration != 0);
            objTimeText.gameObject.SetActive(false);
            // On first setup the whole match lasts as long as the level's duration; later
            // objectives keep that gameTime and only restart objectiveTime.
            gameTime = objectiveTime;
        }
        else
        {
            objTimeText.gameObject.SetActive(currentLevel.duration != 0);
        }

        UI.FindChild("Popup").FindChild("Objective").GetComponent<TextMesh>().text = currentLevel.description;

        shootDelay = currentLevel.shootDelay;

        GameObject you;
        if (!isObjective)
        {
            // Car prefabs load from Resources as "CARS/Car" plus the index; the saved choice
            // defaults to car 1.
            int yourCarIndex = PlayerPrefs.GetInt("SelectedCar", 1);

            if (currentLevel.gameMode == Level.GameModes.PRACTICE)
            {
                // Random.Range(1, 4) returns 1, 2 or 3, so practice uses car 1, 8 or 15 at random.
                int rnd = Random.Range(1, 4);

                switch (rnd)
                {
                    case 1:
                        yourCarIndex = 1;
                        break;
                    case 2:
                        yourCarIndex = 8;
                        break;
                    case 3:
                        yourCarIndex = 15;
                        break;
                }

                // The first practice run always uses car 15 and clears the flag so later runs are
                // random.
                if (PlayerPrefs.GetInt("FirstPractice", 1) == 1)
                {
                    yourCarIndex = 15;
                    PlayerPrefs.SetInt("FirstPractice", 0);
                }
            }

            you = (GameObject)Instantiate(Resources.Load("CARS/Car" + yourCarIndex), slots[0].position, slots[0].rotation);
            you.transform.parent = GameObject.Find("Cars").transform;
            you.transform.FindChild("Basket").GetComponent<SphereCollider>().radius = 3.5f;

            CarScript carScript = you.GetComponent<CarScript>();
            carScript.nickName = "Your Car";
            // The player's speed and power are set here whatever the car model's prefab values
            // are.
            carScript.power = 1000f;
            carScript.maxSpeed = 35f;
            carScript.isHero = true;

            // Ball state restarts with the new car, so no stale holder or ball survives from a
            // previous setup.
            currentBall = null;
            whoHasTheBall.Clear();
            ballFollower = you.transform.FindChild("Direction");
            ballFollower.gameObject.SetActive(true);
            PlayerControl control = you.AddComponent<PlayerControl>();
            control.autoThrottle = autoThrottle;
            control.controlMode = controlMode;

            carScript.manager = this;
            carScript.motorSound.enabled = true;
            Inventory myInventory = you.GetComponent<Inventory>();
            myInventory.carName = "Your Car";
            you.name = "Your Car";
            // Group 0 is the player's side: UpdateUI colors its scores yellow and BallCalculations
            // follows holders outside group 0.
            myInventory.groupNo = 0;
            // carNo is zero-based, one less than the prefab index, and selects the car's icon in
            // UpdateUI.
            myInventory.carNo = yourCarIndex - 1;
            gameCam.GetComponent<SmoothFollow>().target = you.transform;

        }
        else
        {
            // An objective reload reuses the existing player car and resets it through its
            // ResetBasket message.
            you = allPlayers[0].gameObject;

            you.SendMessage("ResetBasket");

            // Only the player's shadow is kept, because the old competitors are removed just
            // below.
            Transform shadows = GameObject.Find("Shadows").transform;

            for (int i = 0; i < shadows.childCount; i++)
            {
                if (!shadows.GetChild(i).GetComponent<DropShadow>().model.Equals(you.transform))
                {
                    Destroy(shadows.GetChild(i).gameObject);
                }
            }

            // Starts at 1 so the player's UI slot and car stay while each old competitor's slot is
            // hidden and the car removed.
            for (int i = 1; i < allPlayers.Length; i++)
            {
                UI.FindChild("Left").FindChild((i + 1).ToString()).gameObject.SetActive(false);
                VacuumDestroy(allPlayers[i]);
            }
        }

        totalScoreText.gameObject.SetActive(isObjective);

        // One entry per competitor plus index 0 for the player.
        if (currentLevel.competitors != null)
            allPlayers = new Transform[currentLevel.competitors.Length + 1];
        else
            allPlayers = new Transform[1];

        allPlayers[0] = you.transform;

        Inventory yourInventory = you.GetComponent<Inventory>();
        // Score, drops and hits restart with each level or objective; mines and missiles are
        // refilled from the level.
        yourInventory.score = 0;
        yourInventory.drops = 0;
        yourInventory.hits = 0;

        yourInventory.mines = currentLevel.mines;
        yourInventory.missiles = currentLevel.missiles;

        UI.FindChild("Right").FindChild("Mine").gameObject.SetActive(yourInventory.mines > 0);
        UI.FindChild("Right").FindChild("Missile").gameObject.SetActive(yourInventory.missiles > 0);

        if (currentLevel.competitors != null)
        {
            int cnt = 1;
            for (int i = 0; i < currentLevel.competitors.Length; i++)
            {
                CompetitorInfo comp = currentLevel.competitors[i];

                // Competitor i spawns at slot i+1; on objective reloads it is placed 8 units above
                // the slot.
                GameObject enemy = (GameObject)Instantiate(Resources.Load("CARS/Car" + comp.index), slots[cnt].position + (isObjective ? 8f : 0) * Vector3.up, slots[cnt].rotation);
                enemy.transform.parent = GameObject.Find("Cars").transform;

                allPlayers[cnt] = enemy.transform;

                CarScript enemyScript = enemy.GetComponent<CarScript>();
                enemyScript.manager = this;
                enemyScript.maxSpeed = comp.maxSpeed;

                Inventory enemyInventory = enemy.GetComponent<Inventory>();
                enemyInventory.groupNo = comp.group;
                enemyInventory.carNo = comp.index - 1;
                enemyInventory.mines = currentLevel.mines;
                enemyInventory.missiles = currentLevel.missiles;

                // Without a name in the level data, the prefab's own names stay.
                if (comp.name != null)
                {
                    enemyInventory.carName = comp.name;
                    enemyScript.nickName = comp.name;
                }

                enemy.AddComponent<AIControl>();
                cnt++;
            }
        }

        if (currentLevel.skittles != null)
        {
            // A negative DROP target means the player must knock down at least |target| skittles,
            // so skittles are marked green and skitMult is +1. Otherwise the target is a limit:
            // with DROP 2, CheckTargetCompletion fails the player on the third drop.
            bool positiveAvailable = false;
            skitMult = -1;
            // Reads currentLevel.targets, so a level with skittles or pedestrians must also define
            // targets.
            for (int m = 0; m < currentLevel.targets.Length; m++)
            {
                TargetInfo target = currentLevel.targets[m];

                if (target.type == TargetInfo.GameTargets.DROP && target.target < 0)
                {
                    positiveAvailable = true;
                    skitMult = 1;
                }
            }


            Transform skittleHolder = GameObject.Find("Skittles").transform;
            for (int k = 0; k < currentLevel.skittles.Length; k++)
            {
                GameObject skittleInstance = (GameObject)Instantiate(skittlePrefab, currentLevel.skittles[k], Quaternion.identity);
                skittleInstance.transform.parent = skittleHolder;
                skittleInstance.GetComponent<ActivateIn>().isGreen = positiveAvailable;
            }
        }

        if (currentLevel.pedestrians != null)
        {
            bool positiveAvailable = false;
            pedMult = -1;
            for (int m = 0; m < currentLevel.targets.Length; m++)
            {
                TargetInfo target = currentLevel.targets[m];

                if (target.type == TargetInfo.GameTargets.HIT && target.target < 0)
                {
                    positiveAvailable = true;
                    pedMult = 1;
                }
            }

            Transform pedesterians = GameObject.Find("Pedesterians").transform;
            for (int k = 0; k < currentLevel.pedestrians.Length; k++)
            {
                GameObject pedInstance = (GameObject)Instantiate(pedestrianPrefab, currentLevel.pedestrians[k], Quaternion.identity);

                // Picks one of 8 cells in the audience texture: x is 0, 0.25, 0.5 or 0.75 and y is
                // 0 or 0.25.
                pedInstance.transform.FindChild("Audience").renderer.material.mainTextureOffset = new Vector2(Random.Range(0, 4) * 0.25f, Random.Range(0, 2) * 0.25f);
                pedInstance.transform.parent = pedesterians;
                pedInstance.GetComponent<ActivateIn>().isGreen = positiveAvailable;
            }
        }

        // Balls come last; the two UpdateUI passes set the car icons and hidden buttons, then show
        // the mine and missile buttons when the inventory has any.
        CreateBalls();
        UpdateUI(null, true);
        UpdateUI(null, false);
    }

    private void SetWeatherConditions()
    {
        // Fog, rain and snow follow the level's flags directly.
        RenderSettings.fog = currentLevel.foggy;
        rain.SetActive(currentLevel.rainy);
        snow.SetActive(currentLevel.snowy);

        if (currentLevel.windy)
        {
            // Material 19 of the Scene renderer switches to TreeShaders[1] with _Wind set to 1 on
            // windy levels and to TreeShaders[0] otherwise.
            GameObject.Find("Environment").transform.FindChild("Scene").renderer.materials[19].shader = TreeShaders[1];
            GameObject.Find("Environment").transform.FindChild("Scene").renderer.materials[19].SetFloat("_Wind", 1f);
        }
        else
        {
            GameObject.Find("Environment").transform.FindChild("Scene").renderer.materials[19].shader = TreeShaders[0];
        }

    }

    /// <summary>
    /// Only cars in a different group count, so teammates and the caller are never returned.
    /// </summary>
    public Transform FindClosestEnemy(Transform mySelf, bool random)
    {
        Transform closest = null;

        if (random)
        {
            // Random mode makes at most 30 random draws and returns the first opponent hit, so it
            // can return null even when an opponent exists; with one player it returns null at
            // once.
            for (int i = 0; allPlayers.Length > 1 && closest == null && i < 30; i++)
            {
                int index = Random.Range(0, allPlayers.Length);
                if (!mySelf.Equals(allPlayers[index]) && mySelf.GetComponent<Inventory>().groupNo != allPlayers[index].GetComponent<Inventory>().groupNo)
                    closest = allPlayers[index];
            }
        }
        else
        {
            // Nearest mode compares straight-line distances to every opponent and returns null
            // when none exists.
            float shortest = float.MaxValue;
            for (int i = 0; i < allPlayers.Length; i++)
            {
                float mag = (allPlayers[i].position - mySelf.position).magnitude;

                if (mag < shortest && !mySelf.Equals(allPlayers[i]) && mySelf.GetComponent<Inventory>().groupNo != allPlayers[i].GetComponent<Inventory>().groupNo)
                {
                    shortest = mag;
                    closest = allPlayers[i];
                }
            }
        }

        return closest;
    }

    /// <summary>
    /// The new ball goes under the Balls parent before SetNewCurrentBall, which then picks
    /// currentBall at random among all balls, not necessarily this one.
    /// </summary>
    public GameObject CreateBall(Vector3 position)
    {
        GameObject ball = (GameObject)Instantiate(ballPrefab, position, Quaternion.identity);
        ball.transform.parent = balls;

        SetNewCurrentBall();
        return ball;
    }

    public Transform CreateMine()
    {
        GameObject mine = (GameObject)Instantiate(minePrefab);

        return mine.transform;
    }

    public Transform CreateMissile()
    {
        GameObject missile = (GameObject)Instantiate(missilePrefab);

        return missile.transform;
    }

    public void CreateExplosion(Vector3 position, Vector3 scale)
    {
        GameObject exp = (GameObject)Instantiate(explosionPrefab);
        exp.transform.position = position;
        exp.transform.localScale = scale;
        // Explosion effects are destroyed after one second.
        Destroy(exp, 1);
    }

    void Update()
    {
        // Slow motion ends 0.6 seconds of game time after it starts; at a time scale of 0.3 that
        // is about 2 real seconds.
        if (Time.time > lastSlowMotion + 0.6f)
            NormalMotion();

        // Each frame closes 10% of the gap to the target, so going from 1 toward 0.3 gives about
        // 0.93, 0.87, 0.81 and so on.
        Time.timeScale = Mathf.Lerp(Time.timeScale, toTimeScale * pauseScale, 0.1f);
        // 0 on a 16:9 screen; on 4:3 it is (1.778 - 1.333) * 10, about 4.4, which pulls the camera
        // farther out, while wider screens give a negative value.
        float adjToAspect = (16 / 9f - ((float)Screen.width / Screen.height)) * 10f;

        // The camera is retuned only once the time scale has settled within 0.01 of toTimeScale,
        // so it is left alone while paused, when the scale heads toward 0 instead.
        if (Mathf.Abs(Time.timeScale - toTimeScale) < 0.01f)
        {
            if (cameraMode == CameraModes.FAR)
            {
                camFollowScript.rotationDamping = 0.4f;
                camFollowScript.heightDamping = 0.4f;
                // FAR on 16:9 gives distance 25 and height 16 at normal speed, and distance 11 and
                // height 2 at a time scale of 0.3.
                camFollowScript.distance = 5 + adjToAspect + 20 * Time.timeScale;
                camFollowScript.height = (20 + adjToAspect / 4) * (Time.timeScale - 0.2f);
            }

            if (cameraMode == CameraModes.NEAR)
            {
                // NEAR does not depend on the time scale: distance 12 and height 6 plus the aspect
                // adjustment.
                camFollowScript.distance = 12 + adjToAspect;
                camFollowScript.height = 6 + adjToAspect / 4;
                camFollowScript.rotationDamping = 2f;
                camFollowScript.heightDamping = 2f;

            }

            if (cameraMode == CameraModes.TOP)
            {
                camFollowScript.rotationDamping = 0.1f;
                camFollowScript.heightDamping = 0.1f;
                // TOP on 16:9 gives distance 15 and height 29 at normal speed, and distance 8 and
                // height 8 at a time scale of 0.3.
                camFollowScript.distance = 5 + adjToAspect + 10 * Time.timeScale;
                camFollowScript.height = 5 + adjToAspect / 4 + 30 * (Time.timeScale - 0.2f);
            }
        }
        if (!gameOver)
        UpdateTime();

        BallCalculations();

        if (Screen.width != resolution.x || Screen.height != resolution.y)
        {
            ArrangeScreen();
        }

        // Escape toggles the pause popup during play and leaves for the menu after the game is
        // over.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (!gameOver)
            {
                if (UI.FindChild("Popup").gameObject.activeSelf)
                    Resume();
                else
                    Pause();
            }
            else
            {
                Clicked("menu");
            }
        }

    }

    /// <summary>
    /// Shows the pressed or released half of the camera button's texture (x 0 or 0.5, row 0.5); the
    /// press only takes effect on release.
    /// </summary>
    public void CameraButtonPressed(bool on, bool ended)
    {
        cameraButton.mainTextureOffset = new Vector2(on ? 0 : .5f, .5f);
        if (ended)
            ChangeCamera();
    }

    /// <summary>
    /// Same texture swap on row 0; on release it pauses when running and resumes when paused.
    /// </summary>
    public void MenuButtonPressed(bool on, bool ended)
    {

        menuButton.mainTextureOffset = new Vector2(on ? 0 : .5f, 0);
        if (ended)
        {
            if (pauseScale == 1)
                Pause();
            else
                Resume();
        }

    }

    void ChangeCamera()
    {
        // Cycles FAR (0), TOP (1), NEAR (2) and back to FAR, and saves the choice for the next
        // scene.
        cameraMode = (CameraModes)((((int)cameraMode) + 1) % 3);

        PlayerPrefs.SetInt("CameraMode", (int)cameraMode);
    }

    private void BallCalculations()
    {
        // With no ball to follow, it picks the first holder outside group 0 and keeps it until
        // HandleBall or DropBall clears followMe.
        if (followMe == null && currentBall == null)
        {
            followMe = FirstPlayerHavingBall(0);
        }

		if (ballFollower != null)
		{
			
			if (currentBall != null || followMe != null)
			{

				// Unity treats a destroyed Transform as false here, so a removed ball falls back
				// to the holder.
				Transform nearest = currentBall ? currentBall : followMe;

				// The marker is reset 2 units above the car, turned toward the target and moved 6
				// units along its own forward axis, so it sits 6 units out toward the ball.
				ballFollower.localPosition = Vector3.up*2;
				ballFollower.LookAt(nearest);

				ballFollower.Translate(0, 0, 6, Space.Self);
			}
		}

    }

    /// <summary>
    /// Only pauseScale and the popup change; Update carries the time scale down over the next
    /// frames.
    /// </summary>
    private void Pause()
    {
        pauseScale = 0f;
        UI.FindChild("Popup").gameObject.SetActive(true);
    }

    private void Resume()
    {
        pauseScale = 1f;
        UI.FindChild("Popup").gameObject.SetActive(false);
    }

    public void SlowMotion()
    {
        // Slow motion starts at most once every 8 seconds of game time, and only when it is
        // enabled.
        if (showSlowMotions && Time.time > lastSlowMotion + 8)
        {
            toTimeScale = 0.3f;
            lastSlowMotion = Time.time;
        }
    }

    public void NormalMotion()
    {
        if (showSlowMotions)
            toTimeScale = 1;
    }

    public void ShowShoot()
    {
        buttons.FindChild("Shoot").gameObject.SetActive(true);
    }

    public void HideShoot()
    {
        buttons.FindChild("Shoot").gameObject.SetActive(false);
    }

    public Transform GetAccesibleShootingPoint()
    {
        // Picks a shooting area at random; with none in the scene the index is out of range and
        // this throws.
        return shootingAreas[Random.Range(0, shootingAreas.Length)];
    }

    /// <summary>
    /// Refreshes every car's score label, the player's mine and missile counts and the total score,
    /// then rechecks the targets, so any score change reported here can end the objective.
    /// </summary>
    public void UpdateUI(Inventory whoUpdated, bool initial)
    {
        if (allPlayers.Length > 0)
        {
            for (int i = 0; i < allPlayers.Length; i++)
            {
                Inventory info = allPlayers[i].GetComponent<Inventory>();

                Transform car = UI.FindChild("Left").FindChild((i + 1).ToString());

                if (initial)
                {
                    // Car icons come from a 4x4 sheet: carNo 5 gives column 1 and row 1, so the
                    // offset is (0.25, 0.5).
                    car.renderer.material.mainTextureOffset = new Vector2((info.carNo % 4) * 0.25f, 0.75f - (info.carNo / 4) * 0.25f);
                    car.gameObject.SetActive(true);
                }
                car.FindChild("Score").GetComponent<TextMesh>().text = info.score.ToString();
                if (info.groupNo == 0)
                    car.FindChild("Score").GetComponent<TextMesh>().color = Color.yellow;
                else
                    car.FindChild("Score").GetComponent<TextMesh>().color = Color.white;
            }

            Inventory me = allPlayers[0].GetComponent<Inventory>();

            UI.FindChild("Right").FindChild("Missile").FindChild("Amount").GetComponent<TextMesh>().text = me.missiles.ToString();
            UI.FindChild("Right").FindChild("Mine").FindChild("Amount").GetComponent<TextMesh>().text = me.mines.ToString();
            totalScoreText.text = totalScore.ToString("N0");

            // Weapon buttons stay hidden on the initial pass and appear on later passes when the
            // player has any left.
            buttons.FindChild("Mine").gameObject.SetActive(me.mines > 0 && !initial);
            buttons.FindChild("Missile").gameObject.SetActive(me.missiles > 0 && !initial);

            CheckTargetCompletion(false, false);
        }

    }

    public void UpdateTime()
    {
        // Text updates are throttled to at most four per second.
        if (Time.time > lastTimeUpdate + 0.25f)
        {
            lastTimeUpdate = Time.time;

            // Remaining time counts whole elapsed seconds and stops at 0: gameTime 180 after 75.6
            // seconds gives 105, shown as "01:45".
            int time = Mathf.Max(0, gameTime - (int)(Time.time - gameStarted));
            int objectiveRemTime = Mathf.Max(0, objectiveTime - (int)(Time.time - objectiveStarted));

            timeText.text = string.Format("{0:D2}:{1:D2}", time / 60, time % 60);
            objTimeText.text = objectiveRemTime.ToString() + " sec.";

            // The flags say which timer ran out; CheckTargetCompletion treats the overall timer
            // and the objective timer differently.
            if (time == 0 || objectiveRemTime == 0)
                CheckTargetCompletion(time == 0, objectiveRemTime == 0);
        }
    }

    /// <summary>
    /// Public check with neither timer expired, available to other scripts after score or stat
    /// changes.
    /// </summary>
    public void CheckTargetCompletion()
    {
        CheckTargetCompletion(false, false);
    }

    void CheckTargetCompletion(bool timeOver, bool objTimeOver)
    {
        // Nothing is evaluated after the game ends or before it starts.
        if (!gameOver)
        {
            Inventory me = allPlayers[0].GetComponent<Inventory>();

            Hashtable returnTable = new Hashtable();

            // heroScore starts as the player's own score and compScore as the best single score on
            // any other team; TEAM targets switch both to team totals.
            int heroScore = me.score;
            int compScore = 0;
            int heroTotal = 0;
            int compTotal = 0;
            for (int i = 0; i < allPlayers.Length; i++)
            {
                Inventory comp = allPlayers[i].GetComponent<Inventory>();

                int compSpecific = 0;
                // returnTable is created fresh on each call, so this lookup always finds nothing
                // and specificScore equals comp.score.
                if (returnTable[i.ToString()] != null)
                {
                    compSpecific = (int)returnTable[i.ToString()];
                }
                int specificScore = compSpecific + comp.score;
                returnTable[i.ToString()] = specificScore;

                if (comp.groupNo == me.groupNo)
                {
                    heroTotal += specificScore;
                }
                else
                {
                    compTotal += specificScore;
                    compScore = Mathf.Max(comp.score, compScore);
                }
            }

            for (int i = 0; i < currentLevel.targets.Length; i++)
            {
                TargetInfo target = currentLevel.targets[i];
                if (target.type == TargetInfo.GameTargets.TEAM)
                {
                    heroScore = heroTotal;
                    compScore = compTotal;
                }
            }

            bool heroReached = true;
            bool compReached = false;
            // heroReached starts true and is only narrowed with &=, so a level with no player-side
            // targets counts as won on the first check. compReached starts false and is widened
            // with |=.
            for (int i = 0; i < currentLevel.targets.Length; i++)
            {

                TargetInfo target = currentLevel.targets[i];

                // SCORE with target 10 is met when the player has 10 and lost when any opponent
                // has 10. DIFF needs a lead of at least target, and COMPDIFF can only cause a
                // loss.
                switch (target.type)
                {
                    case TargetInfo.GameTargets.SCORE:
                        heroReached &= heroScore >= target.target;
                        compReached |= compScore >= target.target;
                        break;
                    case TargetInfo.GameTargets.DIFF:
                        heroReached &= heroScore - compScore >= target.target;
                        compReached |= compScore - heroScore >= target.target;
                        break;
                    case TargetInfo.GameTargets.COMPDIFF:
                        compReached |= compScore - heroScore >= target.target;
                        break;
                    // TIME is met only when the objective timer has run out.
                    case TargetInfo.GameTargets.TIME:
                        heroReached &= objTimeOver;
                        compReached &= objTimeOver;
                        break;
                    // A non-negative HIT target is a limit: exceeding it loses. A negative target
                    // such as -5 needs 5 hits and loses once too few pedestrians remain, for
                    // example 2 left when 3 more hits are needed.
                    case TargetInfo.GameTargets.HIT:
                        if (target.target >= 0)
                        {
                            compReached |= me.hits > target.target;
                        }
                        else
                        {
                            heroReached &= me.hits >= Mathf.Abs(target.target);
                            compReached |= GameObject.Find("Pedesterians").transform.childCount < Mathf.Abs(target.target) - me.hits;
                        }
                        break;
                    case TargetInfo.GameTargets.DROP:
                        if (target.target >= 0)
                        {
                            compReached |= me.drops > target.target;
                        }
                        else
                        {
                            heroReached &= me.drops >= Mathf.Abs(target.target);
                            compReached |= GameObject.Find("Skittles").transform.childCount < Mathf.Abs(target.target) - me.drops;
                        }
                        break;
                    // IGNORE resets compReached to false at that point in the list; targets
                    // checked later can still set it.
                    case TargetInfo.GameTargets.IGNORE:
                        compReached = false;
                        break;
                    // MAX is met only when opponents stay at or below target until a timer runs
                    // out; going above it loses.
                    case TargetInfo.GameTargets.MAX:
                        heroReached &= compScore <= target.target && (timeOver || objTimeOver);
                        compReached |= compScore > target.target;
                        break;
                }
            }

            if (currentLevel.gameMode == Level.GameModes.ARCADE)
            {
                // In arcade, the overall timer ending finishes the run through GameOver(true).
                if (timeOver)
                {
                    whoHasTheBall.Clear();
                    gameOver = true;
                    StartCoroutine(GameOver(true));
                }
                else
                {
                    if (heroReached)
                    {
                        if (!loadingObjective)
                        {
                            whoHasTheBall.Clear();

                            int doneScore = allPlayers[0].GetComponent<Inventory>().score;
                            // Rewards are computed before the next objective loads. With golds 20
                            // and score 3, totalScore grows by 35 and gameTime by 10 + 6 = 16
                            // seconds, capped at 180.
                            totalScore += currentLevel.golds + (doneScore * 5);
                            gameTime = Mathf.Min(180, gameTime + currentLevel.golds / 2 + (doneScore * 2));
                            if (Statics.soundfx) golds.Play();
                            GetRandomObjective();
                        }
                    }
                    else if (compReached || objTimeOver)
                    {
                        // A failed objective moves on to a new one with no reward.
                        if (!loadingObjective)
                        {
                            whoHasTheBall.Clear();
                            if (Statics.soundfx) fails.PlayDelayed(0.5f);
                            GetRandomObjective();
                        }
                    }
                }
            }
            else
            {
                // Outside arcade, reaching the targets wins; a met loss condition or the end of
                // the overall timer loses.
                if (heroReached)
                {
                    gameOver = true;
                    StartCoroutine(GameOver(true));
                    if (Statics.soundfx) golds.PlayDelayed(1.0f);
                }
                else if (compReached || timeOver)
                {
                    gameOver = true;
                    if (Statics.soundfx) fails.PlayDelayed(1.0f);
                    StartCoroutine(GameOver(false));
                }
            }
        }

	}

    /// <summary>
    /// Coroutine that shows the finish popup, saves coins, unlocks progress and stars, and then
    /// requests an interstitial.
    /// </summary>
    IEnumerator GameOver(bool win)
    {
        gameOver = true;

        guiCam.transform.FindChild("PedalSet").FindChild("ButtonSet").gameObject.SetActive(false);
        
        UI.FindChild("Popup").FindChild("LevelName").gameObject.SetActive(false);
        UI.FindChild("Popup").FindChild("Label").gameObject.SetActive(false);
        UI.FindChild("Popup").FindChild("Objective").gameObject.SetActive(false);
        UI.FindChild("Popup").FindChild("Finish").gameObject.SetActive(true);

        float realDuration = Time.time - gameStarted;
        // The reported duration never exceeds the time limit.
        float gameDuration = Mathf.Min(gameTime, realDuration);
        string timeStr = string.Format("{0:D2}:{1:D2}", (int)(gameDuration / 60), (int)(gameDuration % 60));

        if (gameTime > 1000)
            gameTime = (int)realDuration;

        // Example: successScore 60 with gameTime and duration both 120 gives 60 * 1 / 120 * 4 = 2,
        // so 2 stars; the value is clamped to 0..3 and then truncated.
        float successRate = camFollowScript.target.GetComponent<CarScript>().successScore * (gameTime / gameDuration) / gameDuration * 4;
        int levelStars = (int)Mathf.Clamp(successRate, 0, 3);

        // Coins are golds times stars plus one, so a 0-star win still pays golds once; a loss pays
        // nothing.
        int winCoins = currentLevel.golds * (levelStars + 1);

        if (!win)
        {
            winCoins = 0;
        }

        int credits = PlayerPrefs.GetInt("MyCredits", 0) + winCoins;
        PlayerPrefs.SetInt("MyCredits", credits);


        UI.FindChild("Popup").FindChild("Header").GetComponent<TextMesh>().text = "$ " + credits.ToString("N0");
        UI.FindChild("Popup").FindChild("Header").GetComponent<TextMesh>().color = Color.yellow;
        UI.FindChild("Popup").FindChild("Finish").FindChild("Duration").GetComponent<TextMesh>().text = timeStr;
        UI.FindChild("Popup").FindChild("Finish").FindChild("Coins").GetComponent<TextMesh>().text = winCoins.ToString("N0");

        TextMesh compText = UI.FindChild("Popup").FindChild("Finish").FindChild("Message").GetComponent<TextMesh>();

        if (win)
        {
            compText.text = "Level Succeeded";
            compText.color = new Color(0, 0.5f, 0);
            isWin = true;
            // Unlocks are saved only upward, and each group keeps its own highest level under
            // "MaxLevelReached" plus the group number.
            int maxGroupReached = PlayerPrefs.GetInt("MaxGroupReached", 2);
            PlayerPrefs.SetInt("MaxGroupReached", Mathf.Max(maxGroupReached, currentLevel.nextGroup));
            int maxLevelReached = PlayerPrefs.GetInt("MaxLevelReached" + currentLevel.nextGroup, 1);
            PlayerPrefs.SetInt("MaxLevelReached" + currentLevel.nextGroup, Mathf.Max(maxLevelReached, currentLevel.nextLevel));
            int stars = PlayerPrefs.GetInt("Stars_" + currentLevel.packNo + "_" + currentLevel.groupNo + "_" + currentLevel.levelNo, 0);
            int cnt = 3;
            // Removes the first child of each StarGrey slot above the earned count; with 2 stars
            // only StarGrey3's child goes.
            while (cnt > levelStars)
            {
                Destroy(UI.FindChild("Popup").FindChild("Finish").FindChild("StarGrey" + cnt).GetChild(0).gameObject);
                cnt--;
            }
            // The saved star count for this level keeps the best result so far.
            PlayerPrefs.SetInt("Stars_" + currentLevel.packNo + "_" + currentLevel.groupNo + "_" + currentLevel.levelNo, Mathf.Max(stars, levelStars));
        }
        else
        {
            compText.text = "Level Failed";
            Destroy(UI.FindChild("Popup").FindChild("Finish").FindChild("StarGrey1").GetChild(0).gameObject);
            Destroy(UI.FindChild("Popup").FindChild("Finish").FindChild("StarGrey2").GetChild(0).gameObject);
            Destroy(UI.FindChild("Popup").FindChild("Finish").FindChild("StarGrey3").GetChild(0).gameObject);
            UI.FindChild("Popup").FindChild("Start").gameObject.SetActive(false);
            compText.color = new Color(0.6f, 0, 0);
            isLose = true;
        }

        UpdateUI(null, false);

        // WaitForSeconds uses scaled time, so the popup appears 2 game seconds later.
        yield return new WaitForSeconds(2);
        UI.FindChild("Popup").gameObject.SetActive(true);

        yield return new WaitForSeconds(2.5f + AdsManager.interstitialSpan);
        AdsManager.AdNetworkAction(AdsManager.AdTypes.INTERSTITIAL, AdsManager.Networks.ADMOB, AdsManager.AdAction.REUQEST, AdsManager.BannerPosition.TOP, true);

    }

    /// <summary>
    /// Reached from "start": before any result it starts or resumes play (in arcade by loading a
    /// random objective), after a win it loads the next level or the level list, and after a loss
    /// it reloads the same level.
    /// </summary>
    public void Continue()
    {
        if (!isWin && !isLose)
        {
            gameOver = false;
            pauseScale = 1f;
            UpdateUI(null, false);

            lastInterstitialShow = Time.time;

            if (currentLevel.gameMode == Level.GameModes.ARCADE)
            {
                GetRandomObjective();
            }
            ReleaseBalls();
        }
        else
        {
            if (isWin)
            {
                if (currentLevel.packCompleted)
                    GoToLevels();
                else
                    Level.LoadLevel(this, currentLevel.levelDataName, currentLevel.packNo, currentLevel.nextGroup, currentLevel.nextLevel);
            }
            if (isLose)
                Level.LoadLevel(this, currentLevel.levelDataName, currentLevel.packNo, currentLevel.groupNo, currentLevel.levelNo);
        }

        UI.FindChild("Popup").gameObject.SetActive(false);
    }

    private void ReleaseBalls()
    {
        for (int i = 0; i < balls.childCount; i++)
        {
            balls.GetChild(i).gameObject.SetActive(true);
            // Each ball is switched on and pushed upward with a random acceleration between 100
            // and 1000.
            balls.GetChild(i).rigidbody.AddForce(Vector3.up * Random.Range(100f, 1000f), ForceMode.Acceleration);
        }
    }

    public void ReTargetAI(Transform me)
    {
        for (int i = 0; i < allPlayers.Length; i++)
        {
            // DontRequireReceiver lets cars without a ReTarget handler ignore the message.
            allPlayers[i].SendMessage("ReTarget", me, SendMessageOptions.DontRequireReceiver);
        }
    }

    private void GetRandomObjective()
    {
        loadingObjective = true;
        int random = lastObjective;
        while (random == lastObjective)
        {
            // Random.Range with integer bounds excludes the upper bound, so Count reaches the last
            // entry of levelWeights. The loop repeats until the pick differs from lastObjective; if
            // every entry maps to the same objective, it never ends.
            random = (int)levelWeights[Random.Range(0, levelWeights.Count)] + 1;
        }

        lastObjective = random;
        // Objectives are 1-based levels of group 2 in pack 1 of the arcade data; the result
        // arrives in LevelLoaded.
        Level.LoadLevel(this, "Data/Arcade", 1, 2, random);
    }

    /// <summary>
    /// Swaps arcade objectives in place: the objective text shows after 0.5 seconds, old skittles
    /// and pedestrians are cleared, and 1.5 seconds later the level data is applied and play
    /// resumes.
    /// </summary>
    IEnumerator SetLevelAsync()
    {
        yield return new WaitForSeconds(0.5f);

        UI.FindChild("Objective").FindChild("Text").GetComponent<TextMesh>().text = currentLevel.description;
        UI.FindChild("Objective").gameObject.SetActive(true);

        DestroyOldGameObjects();
        
        yield return new WaitForSeconds(1.5f);

        SetLevelData(true);

        gameOver = false;

        // An interstitial is requested only once interstitialDelay has passed since the last one,
        // followed by a 3 second wait before the balls are released.
        if (Time.time > lastInterstitialShow + AdsManager.interstitialDelay)
        {
            lastInterstitialShow = Time.time;
            AdsManager.AdNetworkAction(AdsManager.AdTypes.INTERSTITIAL, AdsManager.Networks.ADMOB, AdsManager.AdAction.REUQEST, AdsManager.BannerPosition.TOP, true);
            yield return new WaitForSeconds(3f);
        }

        ReleaseBalls();

        // Clearing this last lets CheckTargetCompletion reward or fail the new objective.
        loadingObjective = false;
    }

    private void LevelLoaded(Level level)
    {
        currentLevel = level;

        // A session that began in arcade mode keeps its scene and swaps objectives; any other mode
        // reloads the level scene and adds the Game scene on top.
        if (resetLevel.gameMode == Level.GameModes.ARCADE)
            StartCoroutine(SetLevelAsync());
        else
        {
            Application.LoadLevel(level.sceneName);
            Application.LoadLevelAdditive("Game");
            // Switching into an arcade level also asks Level for the arcade level list.
            if (level.gameMode == Level.GameModes.ARCADE)
            {
                Level.GetLevels(this, "Data/Arcade", 1, 2);
            }
        }
    }

    private void LevelLoadFailed()
    {
    }

    private void LevelWeightsReceived(ArrayList weights)
    {
        this.levelWeights = weights;
    }

    private void LevelWeightsReceiveFailed()
    {
    }

    /// <summary>
    /// Button ids: "menu" leaves, "restart" reloads the starting level's scenes, "start" continues
    /// or resumes, and "options" leaves for the menu with Statics.toOptions set.
    /// </summary>
    void Clicked(string id)
    {
        switch (id)
        {
            case "menu":
                GoToMenu();
                break;
            case "restart":
                currentLevel = resetLevel;
                Application.LoadLevel(currentLevel.sceneName);
                Application.LoadLevelAdditive("Game");
                break;
            case "start":
                if (gameOver)
                    Continue();
                else
                    Resume();
                break;
            case "options":
                Statics.toOptions = true;
                GoToMenu();
                break;
        }
    }

    /// <summary>
    /// In arcade mode a shown interstitial pauses the game so the timer and objectives wait.
    /// </summary>
    void InterstitialAdShown()
    {
        if (currentLevel.gameMode == Level.GameModes.ARCADE)
        {
            Pause();
        }
    }

    void GoToMenu()
    {
		// Menus use portrait; Awake switches back to auto rotation for matches.
		Screen.orientation = ScreenOrientation.Portrait;
        Application.LoadLevel("Menu");

    }

    void GoToLevels()
    {
		Screen.orientation = ScreenOrientation.Portrait;
        Application.LoadLevel("Levels");
    }

    public void CreateCounter(Vector3 position, string counter, Color color)
    {
        Transform counterTransform = ((GameObject)Instantiate(counterPrefab, position, Quaternion.identity)).transform;
        // The counter's forward is the flattened direction from the camera to it, so it stays
        // upright and faces away from the camera horizontally.
        Vector3 diff = position - gameCam.transform.position;
        diff.y = 0;
        counterTransform.forward = diff;

        counterTransform.GetComponent<RaiseFadeText>().text = counter;
        counterTransform.GetComponent<RaiseFadeText>().color = color;
    }

    public bool IsPlayerHavingBall(Transform t)
    {
        return whoHasTheBall.Contains(t);
    }

    public void HandleBall(Transform t)
    {
        followMe = null;
        if (!whoHasTheBall.Contains(t))
        {
            whoHasTheBall.Add(t);
        }
    }

    public void DropBall(Transform t)
    {
        followMe = null;
        if (whoHasTheBall.Contains(t))
        {
            whoHasTheBall.Remove(t);
        }
    }

    /// <summary>
    /// True when anyone other than t holds a ball: t holding with 1 holder gives false, t not
    /// holding with 1 holder gives true, and t holding with 2 holders gives true.
    /// </summary>
    public bool IsAnyoneHasBall(Transform t)
    {
        bool including = whoHasTheBall.Contains(t);
        return (!including && whoHasTheBall.Count > 0) || whoHasTheBall.Count > 1;
    }

    /// <summary>
    /// Returns a random ball holder outside the given group, or null when there is none; any
    /// exception inside is caught, so whatever was picked so far is returned.
    /// </summary>
    public Transform RandomPlayerHavingBall(int group)
    {
        Transform who = null;

        try
        {
            List<Transform> enemies = new List<Transform>();
            for (int i = 0; i < whoHasTheBall.Count; i++)
            {
                if (whoHasTheBall[i].GetComponent<Inventory>().groupNo != group)
                {
                    enemies.Add(whoHasTheBall[i]);
                }
                if (enemies.Count > 0)
                {
                    who = enemies[Random.Range(0, enemies.Count)];
                }
            }
        }
        catch {}
        return who;
    }

    /// <summary>
    /// Returns the first holder outside the given group; an entry that throws is skipped.
    /// </summary>
    public Transform FirstPlayerHavingBall(int group)
    {
        Transform who = null;
        for (int i = 0; i < whoHasTheBall.Count; i++)
        {
            try
            {
                if (whoHasTheBall[i].GetComponent<Inventory>().groupNo != group)
                {
                    who = whoHasTheBall[i];
                    break;
                }
            }
            catch {}

        }
        return who;
    }

    /// <summary>
    /// Stored in PlayerPrefs by value (FAR 0, TOP 1, NEAR 2), and ChangeCamera cycles through them
    /// in this order.
    /// </summary>
    public enum CameraModes
    {
        FAR, TOP, NEAR
    }

}

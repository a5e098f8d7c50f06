/*
 * Drives the main menu: it sets up persistent music, lays out the menu for the screen's aspect
 * ratio, and handles button clicks and the Escape key through Clicked. Settings are read from and
 * written to PlayerPrefs and mirrored into Statics, and each on/off toggle's texture offset is set
 * to match. The camera eases between a home view and an options view by moving toPos, which Update
 * follows every frame. Game modes open only once a car has been selected; otherwise the Profile
 * scene opens instead. LevelLoaded swaps in the chosen level's scene and then adds the Game scene
 * on top of it.
 */
using UnityEngine;

public class Menu : MonoBehaviour
{
    public Transform mainCam;
    public GameObject music;
    public AudioSource wooshSound;

    /// <summary>
    /// Target the camera eases towards. An x of 0 is the home view and a positive x is the options
    /// view; Update also reads x == 0 to decide whether the camera should wobble.
    /// </summary>
    Vector3 toPos = new Vector3(0, 0, -3);
    Vector3 camSpeed = Vector3.zero;

    void Start()
    {
        Application.targetFrameRate = 6000;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        // A stored 1 means on, and an unset key also counts as on, so music and sound effects both
        // start enabled until toggled.
        Statics.music = PlayerPrefs.GetInt("Music", 1) == 1;
        Statics.soundfx = PlayerPrefs.GetInt("SoundFx", 1) == 1;

        // A second "Music" object appears when the menu is re-entered, because the first survives
        // scene loads; the new one is destroyed and the surviving one is adopted. Destroy waits
        // for the frame's end, so the new one is still found and is passed over.
        if (GameObject.FindGameObjectsWithTag("Music").Length > 1)
        {
            GameObject doomed = music;
            Destroy(music);
            music = System.Array.Find(GameObject.FindGameObjectsWithTag("Music"), m => m != doomed);
        }
        else
        {
            DontDestroyOnLoad(GameObject.Find("Music"));
            if (Statics.music)
                GameObject.Find("Music").GetComponent<AudioSource>().Play();
        }
        // This runs after either branch, so whichever Music object ends up in the field is set to
        // full volume.
        AudioSource audio = music.GetComponent<AudioSource>();
        audio.volume = 1.0f;

        ArrangeScreen();
        AdsManager.CreateAdListener(this);

        // Statics.toOptions lets another scene ask for the options view on return. It is cleared
        // here so that the next entry starts at home.
        if (Statics.toOptions)
            Clicked("options");
        Statics.toOptions = false;
    }

    void OnDestroy()
    {
        // With music switched off, the kept Music object goes with the menu. With music on, it
        // lives on through DontDestroyOnLoad.
        if (!Statics.music)
            Destroy(music);
    }

    void Update()
    {
        // In the home view the camera sways, with pitch swinging up to 2 degrees and yaw up to 3
        // degrees on two unrelated periods. Elsewhere it eases back to level, moving 10% of the
        // way each frame.
        if (toPos.x == 0)
            mainCam.rotation = Quaternion.Slerp(mainCam.rotation,
                Quaternion.Euler(2 * Mathf.Cos(.631f * Time.time % (Mathf.PI * 2)),
			                     3 * Mathf.Sin(1.773f * Time.time % (Mathf.PI * 2)),
			                     0), 0.1f);
        else
            mainCam.rotation = Quaternion.Slerp(mainCam.rotation, Quaternion.identity, 0.1f);

        // camSpeed carries SmoothDamp's velocity from frame to frame. It must persist, or the
        // motion would restart from rest every frame.
        mainCam.position = Vector3.SmoothDamp(mainCam.position, toPos, ref camSpeed, 0.1f);

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape both returns to the home view and hides the full-screen ad.
            Clicked("home");
            Clicked("close");
        }
    }

    void LevelLoaded(Level level)
    {
        Manager.currentLevel = level;
        // LoadLevel replaces the menu with the level's scene first. LoadLevelAdditive then adds
        // the Game scene without unloading it.
        Application.LoadLevel(level.sceneName);
        Application.LoadLevelAdditive("Game");
    }

    void LevelLoadFailed()
    {

    }

    void Clicked(string id)
    {
        switch (id)
        {
        case "profile":
            Application.LoadLevel("Profile");
            break;
        case "arcade":
            LoadArcadeMode();
            break;
        case "story":
            LoadStoryMode();
            break;
        case "practice":
            LoadPracticeMode();
            break;
        case "options":
            // The short-to-long side ratio, the same in portrait or landscape. For 1920x1080 it is
            // 0.5625, so the options view sits at x ≈ 5.91.
            float ratio = Mathf.Min((float)Screen.width / Screen.height, (float)Screen.height / Screen.width);
            toPos = new Vector3(ratio * 10.5f, 0, -3);
            if (Statics.soundfx) wooshSound.Play();
            break;
        case "home":
            toPos = new Vector3(0, 0, -3);
            if (Statics.soundfx) wooshSound.Play();
            break;
        case "sound":
            Statics.soundfx = !Statics.soundfx;
            // value is 1 or 0, and the offsets 0.5 and 0 pick one half of the toggle's texture.
            var value = Statics.soundfx ? 1 : 0;
            PlayerPrefs.SetInt("SoundFx", value);
            GameObject.Find("SoundFX").renderer.material.mainTextureOffset = new Vector2(0, value * 0.5f);
            break;
        case "music":
            Statics.music = !Statics.music;
            if (Statics.music)
                GameObject.Find("Music").GetComponent<AudioSource>().Play();
            else
                GameObject.Find("Music").GetComponent<AudioSource>().Stop();
            value = Statics.music ? 1 : 0;
            PlayerPrefs.SetInt("Music", value);
            GameObject.Find("MusicFX").renderer.material.mainTextureOffset = new Vector2(0, value * 0.5f);
            break;
        case "auto":
            // This flips between 0 and 1, with 0 as the default when unset. The control icons are
            // redrawn because their texture column depends on this value.
            value = PlayerPrefs.GetInt("Auto", 0);
            if (value == 0)
                value = 1;
            else
                value = 0;
            PlayerPrefs.SetInt("Auto", value);
            GameObject.Find("Auto").renderer.material.mainTextureOffset = new Vector2(0, value * 0.5f);
            UpdateControlMethods();
            break;
        case "slow":
            // This is the same flip, but here an unset key counts as 1, so slow motion starts on.
            value = PlayerPrefs.GetInt("SlowMotion", 1);
            if (value == 0)
                value = 1;
            else
                value = 0;
            PlayerPrefs.SetInt("SlowMotion", value);
            GameObject.Find("SlowMotion").renderer.material.mainTextureOffset = new Vector2(0, value * 0.5f);
            break;
        case "buttons":
            // This stores the enum's integer value, which is BUTTONS = 1, STEERING = 2, TILT = 3.
            PlayerPrefs.SetInt("ControlMethod", (int)PlayerControl.ControlMode.BUTTONS);
            UpdateControlMethods();
            break;
        case "steering":
            PlayerPrefs.SetInt("ControlMethod", (int)PlayerControl.ControlMode.STEERING);
            UpdateControlMethods();
            break;
        case "tilt":
            PlayerPrefs.SetInt("ControlMethod", (int)PlayerControl.ControlMode.TILT);
            UpdateControlMethods();
            break;
        case "close":
            GameObject.Find("FullScreenAd").transform.FindChild("Ad").gameObject.SetActive(false);
            break;
        }
    }

    void LoadArcadeMode()
    {
        // A SelectedCar of 0, or none stored, sends the player to Profile to choose a car first.
        if (PlayerPrefs.GetInt("SelectedCar", 0) > 0)
            Level.LoadLevel(this, "Data/Arcade", 1, 1, 1);
        else
            Application.LoadLevel("Profile");
    }

    void LoadPracticeMode()
    {
        if (PlayerPrefs.GetInt("SelectedCar", 0) > 0)
            Level.LoadLevel(this, "Data/Practice", 1, 1, 1);
        else
            Application.LoadLevel("Profile");
    }

    void LoadStoryMode()
    {
        if (PlayerPrefs.GetInt("SelectedCar", 0) > 0)
            Application.LoadLevel("Levels");
        else
            Application.LoadLevel("Profile");
    }

    void ArrangeScreen()
    {
        float ratio = Mathf.Min((float)Screen.width / Screen.height, (float)Screen.height / Screen.width);
        // 0.5625 is the 16:9 short-to-long ratio, so a 16:9 screen gets add = 0 and no shift. On a
        // 4:3 screen add = 0.1875, so LogoBig moves 0.94 right and up, and MenuItems scales to
        // 1.225. Translate is relative, so this must run only once per scene load.
        float add = ratio - 0.5625f;
        GameObject.Find("LogoBig").transform.Translate(add * 5, add * 5, 0);
        GameObject.Find("SettingsIcon").transform.Translate(add * 5, 0, 0);
        GameObject.Find("BasketBallBig").transform.Translate(-add * 4, add * 4, 0);
        GameObject.Find("MenuItems").transform.localScale = new Vector3(1 + add * 1.2f, 1 + add * 1.2f, 1 + add * 1.2f);
        GameObject.Find("MenuItems").transform.Translate(0, add * 5, 0);
        GameObject.Find("CarJump").transform.Translate(-add * 1, 0, 0);
        GameObject.Find("Options").transform.Translate(add * 5, 0, 0);
        GameObject.Find("OpBack").transform.localScale = new Vector3(0.85f + add * 1.2f, 0.85f + add * 1.2f, 1);

        // Each toggle's texture half is restored from stored settings, using the same defaults as
        // Clicked.
        GameObject.Find("SoundFX").renderer.material.mainTextureOffset = new Vector2(0, PlayerPrefs.GetInt("SoundFx", 1) * 0.5f);
        GameObject.Find("MusicFX").renderer.material.mainTextureOffset = new Vector2(0, PlayerPrefs.GetInt("Music", 1) * 0.5f);

        GameObject.Find("Auto").renderer.material.mainTextureOffset = new Vector2(0, PlayerPrefs.GetInt("Auto", 0) * 0.5f);
        GameObject.Find("SlowMotion").renderer.material.mainTextureOffset = new Vector2(0, PlayerPrefs.GetInt("SlowMotion", 1) * 0.5f);

        UpdateControlMethods();
    }

    /// <summary>
    /// The first child of the selected mode's icon marks it as selected.
    /// </summary>
    void UpdateControlMethods()
    {
        var selected = PlayerPrefs.GetInt("ControlMethod", (int)PlayerControl.ControlMode.BUTTONS);
        // The texture column is chosen by Auto, at 0 or 0.5. Each icon's row is fixed, at 0.667,
        // 0.333 or 0.
        float pos = PlayerPrefs.GetInt("Auto", 0) * 0.5f;
        GameObject.Find("Buttons").renderer.material.mainTextureOffset = new Vector2(pos, 0.666666f);
        GameObject.Find("Steering").renderer.material.mainTextureOffset = new Vector2(pos, 0.333333f);
        GameObject.Find("Tilt").renderer.material.mainTextureOffset = new Vector2(pos, 0);
        GameObject.Find("Buttons").transform.GetChild(0).gameObject.SetActive(selected == (int)PlayerControl.ControlMode.BUTTONS);
        GameObject.Find("Steering").transform.GetChild(0).gameObject.SetActive(selected == (int)PlayerControl.ControlMode.STEERING);
        GameObject.Find("Tilt").transform.GetChild(0).gameObject.SetActive(selected == (int)PlayerControl.ControlMode.TILT);
    }
}

/*
 * Turns player input into driving commands on the CarScript attached to the same object and
 * animates the on-screen controls it takes from Manager.me. On Windows in the editor it reads
 * keyboard axes and keys. Elsewhere it clears the car's inputs every frame and rebuilds them from
 * touches raycast onto HUD colliders, so a control counts only while a finger is on it. Tilt,
 * steering wheel and button modes choose where steering comes from. Pressed flags combined with On
 * flags play each button's Push or Pop animation once per press and release. After game over it
 * holds zero throttle and the handbrake.
 */
using UnityEngine;

public class PlayerControl : MonoBehaviour
{
    public enum ControlMode
    {
        KEYBOARD, BUTTONS, STEERING, TILT
    };

    public bool autoThrottle;
    public ControlMode controlMode = ControlMode.STEERING;

    CarScript carScript;
    Transform gasPedal, brakePedal, handBrake, steer;
    Animation shoot, missile, mine, left, right;
    float handBrakePos, gasPos, brakePos, steerAngle, lastSteerAngle;
    /// <summary>
    /// Each Pressed flag is rebuilt from touches every frame. Each On flag keeps the previous
    /// state, so comparing the two detects press and release edges.
    /// </summary>
    bool shootPressed, missilePressed, minePressed, leftPressed, rightPressed,
        shootOn, missileOn, mineOn, leftOn, rightOn;

    Camera guiCam;

    void Start()
    {
        guiCam = Manager.me.guiCam;
        gasPedal = Manager.me.gasPedal;
        brakePedal = Manager.me.brakePedal;
        handBrake = Manager.me.handBrake;
        steer = Manager.me.steer;
        shoot = Manager.me.shoot;
        missile = Manager.me.missile;
        mine = Manager.me.mine;
        left = Manager.me.left;
        right = Manager.me.right;
        // Animation speed is a playback multiplier; the single-tap PushPop plays 3x and the held
        // Push/Pop play 2x.
        shoot["PushPop"].speed = 3;
        shoot["Push"].speed = 2;
        shoot["Pop"].speed = 2;
        missile["Push"].speed = 2;
        missile["Pop"].speed = 2;
        mine["Push"].speed = 2;
        mine["Pop"].speed = 2;
        left["Push"].speed = 2;
        left["Pop"].speed = 2;
        right["Push"].speed = 2;
        right["Pop"].speed = 2;

        carScript = GetComponent<CarScript>();

        //Steering
        if (controlMode == ControlMode.STEERING)
            steer.gameObject.SetActive(true);

        //Buttons
        if (controlMode == ControlMode.BUTTONS)
            left.transform.parent.parent.gameObject.SetActive(true);

        // With automatic throttle the gas pedal is hidden and the brake takes its place. In button
        // mode the brake goes too, the handbrake shrinks to half size, and UpdateView moves the
        // controls into a symmetric layout.
        if (autoThrottle)
        {
            gasPedal.gameObject.SetActive(false);
            brakePedal.transform.localPosition = gasPedal.transform.localPosition;
            if (controlMode == ControlMode.BUTTONS)
            {
                handBrake.localScale *= 0.5f;
                left.transform.parent.parent.localRotation = Quaternion.identity;
                brakePedal.gameObject.SetActive(false);
                UpdateView();
            }
        }

        carScript.isHero = true;
    }

    public void UpdateView()
    {
        if (autoThrottle && controlMode == ControlMode.BUTTONS)
        {
            // The handbrake goes to a fixed world position, and the right button group is mirrored
            // across x = 0 from the left group.
            handBrake.position = new Vector3(0, 0.78f, 2);
            right.transform.parent.position = new Vector3(-left.transform.parent.position.x,
                                                left.transform.parent.position.y,
                                                left.transform.parent.position.z);
        }
    }

    void Update()
    {
        if (!Manager.me.gameOver)
        {
            if (Application.platform == RuntimePlatform.WindowsEditor)
            {
                carScript.horizontal = Input.GetAxis("Horizontal");
                carScript.throttle = Input.GetAxis("Vertical");
                if (Input.GetKeyDown(KeyCode.LeftControl))
                {
                    carScript.ThrowBall();
                    shoot.Play("PushPop");
                }
                if (Input.GetKeyDown(KeyCode.LeftShift))
                {
                    carScript.DropMine();
                    mine.Play("PushPop");
                }
                if (Input.GetKeyDown(KeyCode.LeftAlt))
                {
                    carScript.LaunchMissile();
                    missile.Play("PushPop");
                }
                if (Input.GetKeyDown(KeyCode.C))
                    Manager.me.CameraButtonPressed(false, true);
                carScript.HandBrake(Input.GetKey(KeyCode.Space));
                // In the editor the wheel graphic follows the keyboard axis, with ±1 mapped to ±90
                // degrees. The lerp factor 0.1·dt·100 is about 0.17 of the gap per frame at 60
                // fps.
                steerAngle = Mathf.Lerp(steerAngle, carScript.horizontal * 90, 0.1f * Time.deltaTime * 100);
            }
            else
            {
                // Inputs are cleared before the touch scan, so releasing a finger stops its effect
                // on the next frame.
                carScript.throttle = 0;
                carScript.horizontal = 0;
                carScript.HandBrake(false);
                shootPressed = missilePressed = minePressed = leftPressed = rightPressed = false;
                var steering = false;
                if (controlMode == ControlMode.TILT)
                    carScript.horizontal = Mathf.Clamp(Input.acceleration.x * 3, -1, 1);
                // Both HUD buttons are reported as not touched first, then again as touched for
                // any touch on them. The second argument is true on the frame the finger lifts.
                Manager.me.CameraButtonPressed(false, false);
                Manager.me.MenuButtonPressed(false, false);
                for (int i = 0; i < Input.touchCount; i++)
                {
                    Touch touch = Input.GetTouch(i);
                    RaycastHit hit;
                    // 1 << 14 limits the ray to layer 14, up to 20 units from the GUI camera.
                    if (Physics.Raycast(guiCam.ScreenPointToRay(touch.position), out hit, 20, 1 << 14))
                    {
                        var tag = hit.collider.tag;
                        if (string.Compare(tag, "CSteer") == 0)
                        {
                            if (controlMode == ControlMode.STEERING)
                            {
                                float angle = Angle(hit.point - hit.collider.transform.position, Vector3.up);
                                if (touch.phase == TouchPhase.Began)
                                {
                                    // On first touch the wheel jumps to the finger's angle,
                                    // clamped to ±90.
                                    lastSteerAngle = Mathf.Clamp(angle, -90, 90);
                                    steerAngle = lastSteerAngle;
                                }
                                if (touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary)
                                {
                                    // Movement adds the change in finger angle, taking the shorter
                                    // way around the circle. For example, going from 170 to -175
                                    // gives an offset of -345, which becomes +15.
                                    var offset = angle - lastSteerAngle;
                                    if (360 - Mathf.Abs(offset) < Mathf.Abs(offset))
                                        offset = (360 - Mathf.Abs(offset)) * -Mathf.Sign(offset);
                                    lastSteerAngle = angle;
                                    steerAngle = Mathf.Clamp(steerAngle + offset, -90, 90);
                                }
                                steering = true;
                            }
                        }
                        else if (string.Compare(tag, "CLeft") == 0)
                        {
                            leftPressed = true;
                            // If left and right are both held with automatic throttle, the car
                            // reverses and steers straight. The touch processed second sees the
                            // other already pressed and overrides the first one's steering.
                            if (autoThrottle && rightPressed)
                            {
                                carScript.horizontal = 0;
                                carScript.throttle = -1;
                            }
                            else
                            {
                                carScript.horizontal = -1;
                            }
                        }
                        else if (string.Compare(tag, "CRight") == 0)
                        {
                            rightPressed = true;
                            if (autoThrottle && leftPressed)
                            {
                                carScript.horizontal = 0;
                                carScript.throttle = -1;
                            }
                            else
                            {
                                carScript.horizontal = 1;
                            }
                        }
                        else if (string.Compare(tag, "CGas") == 0)
                        {
                            carScript.throttle = 1;
                        }
                        else if (string.Compare(tag, "CBrake") == 0)
                        {
                            carScript.throttle = -1;
                        }
                        else if (string.Compare(tag, "CHBrake") == 0)
                        {
                            carScript.HandBrake(true);
                        }
                        else if (string.Compare(tag, "CShoot") == 0)
                        {
                            shootPressed = true;
                            // Firing happens only on the touch's first frame, so holding the
                            // button does not refire.
                            if (touch.phase == TouchPhase.Began)
                                carScript.ThrowBall();
                        }
                        else if (string.Compare(tag, "CMissile") == 0)
                        {
                            missilePressed = true;
                            if (touch.phase == TouchPhase.Began)
                                carScript.LaunchMissile();
                        }
                        else if (string.Compare(tag, "CMine") == 0)
                        {
                            minePressed = true;
                            if (touch.phase == TouchPhase.Began)
                                carScript.DropMine();
                        }
                        else if (string.Compare(tag, "CMenu") == 0)
                        {
                            Manager.me.MenuButtonPressed(true, touch.phase == TouchPhase.Ended);
                        }
                        else if (string.Compare(tag, "CCamera") == 0)
                        {
                            Manager.me.CameraButtonPressed(true, touch.phase == TouchPhase.Ended);
                        }
                    }
                }
                if (shootPressed && !shootOn) { shootOn = true; shoot.Play("Push"); }
                if (!shootPressed && shootOn) { shootOn = false; shoot.Play("Pop"); }
                if (missilePressed && !missileOn) { missileOn = true; missile.Play("Push"); }
                if (!missilePressed && missileOn) { missileOn = false; missile.Play("Pop"); }
                if (minePressed && !mineOn) { mineOn = true; mine.Play("Push"); }
                if (!minePressed && mineOn) { mineOn = false; mine.Play("Pop"); }
                if (leftPressed && !leftOn) { leftOn = true; left.Play("Push"); }
                if (!leftPressed && leftOn) { leftOn = false; left.Play("Pop"); }
                if (rightPressed && !rightOn) { rightOn = true; right.Play("Push"); }
                if (!rightPressed && rightOn) { rightOn = false; right.Play("Pop"); }
                // With no finger on the wheel, it drifts back to centre at the same rate as in the
                // editor.
                if (!steering)
                    steerAngle = Mathf.Lerp(steerAngle, 0, 0.1f * Time.deltaTime * 100);
                if (controlMode == ControlMode.STEERING)
                    carScript.horizontal = Mathf.Clamp(steerAngle / 90, -1, 1);
            }
            // Pedal tilt follows smoothed throttle: the gas uses only the positive part and the
            // brake only the negative part. Full reverse therefore tilts the brake to 30 degrees.
            gasPedal.localRotation = Quaternion.Euler(15 + 15 * Mathf.Max(0, gasPos), -10, 0);
            brakePedal.localRotation = Quaternion.Euler(15 - 15 * Mathf.Min(0, brakePos), -10, 0);
            handBrake.localRotation = Quaternion.Euler(15 + handBrakePos, -10, 0);
            steer.localRotation = Quaternion.Euler(0, 10, -steerAngle);
            if (carScript.doHandBrake)
                handBrakePos = Mathf.Lerp(handBrakePos, -15, 0.2f * Time.deltaTime * 100);
            else
                handBrakePos = Mathf.Lerp(handBrakePos, 0, 0.2f * Time.deltaTime * 100);
            gasPos = Mathf.Lerp(gasPos, carScript.throttle, 0.2f * Time.deltaTime * 100);
            brakePos = Mathf.Lerp(brakePos, carScript.throttle, 0.2f * Time.deltaTime * 100);
            // Automatic throttle turns any non-negative throttle into full throttle, unless
            // braking, reversing or the handbrake is on.
            if (autoThrottle && carScript.throttle >= 0 && !carScript.doHandBrake)
                carScript.throttle = 1;
        }
        else
        {
            carScript.throttle = 0;
            carScript.horizontal = 0;
            carScript.HandBrake(true);
        }
    }

    public float Angle(Vector3 a, Vector3 b)
    {
        // The sign comes from the z component of the cross product, so a point right of centre
        // gives +90 against up and a point left of centre gives -90. Mathf.Sign(0) is 1, so
        // parallel vectors count as positive.
        var angle = Vector3.Angle(a, b);
        return angle * Mathf.Sign(Vector3.Cross(a, b).z);
    }
}

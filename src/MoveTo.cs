/*
 * Animates an object into place each time it is enabled. It jumps out by distance and stays hidden
 * for delay seconds. It then appears, plays starSound once if sound effects are on, and slides
 * back to its original local position over speed seconds. When done, it hides its parent's
 * renderer and removes itself.
 */
using UnityEngine;

public class MoveTo : MonoBehaviour
{
    public AudioClip starSound;
    public float delay;
    public float speed;
    public Vector3 distance;

    Vector3 rootPos;
    Vector3 currentPos;
    float timeStarted;
    Transform t;
    bool soundPlayed;

    void OnEnable()
    {
        t = transform;
        rootPos = t.localPosition;
        // The position where it was enabled is the destination; the object starts displaced by
        // distance.
        t.localPosition = rootPos + distance;
        timeStarted = Time.time;
        renderer.enabled = false;
    }

    void Update()
    {
        if (Time.time > timeStarted + delay)
        {
            if (!soundPlayed)
            {
                renderer.enabled = true;
                if (Statics.soundfx)
                    AudioSource.PlayClipAtPoint(starSound, Vector3.zero);
                soundPlayed = true;
            }
            // The fraction runs from 1 down to 0 over speed seconds. For example, with speed 0.5,
            // 0.25 s after the delay the object is halfway home.
            t.localPosition = rootPos + distance * Mathf.Clamp(1 - (Time.time - timeStarted - delay) / speed, 0, 1);
            if (Time.time > timeStarted + delay + speed)
            {
                t.parent.renderer.enabled = false;
                Destroy(this);
            }
        }
    }
}

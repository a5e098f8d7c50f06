/*
 * Arms a mine one second after it appears. It then blinks its halo and indicator every half second
 * and explodes on any trigger contact, or on its own after ten seconds. The explosion spawns a
 * short-lived effect and pushes, spins and sends DropBall to every rigidbody that owns a collider
 * on layers 10 or 11 within 10 units. It then removes itself, so it fires only once.
 */
using UnityEngine;

public class Mine : MonoBehaviour
{
    public GameObject explodeFab;
    GameObject halo;
    Material indicator;
    float lastTimeUpdate;
    float timeStarted;

    void Start()
    {
        halo = transform.FindChild("Halo").gameObject;
        indicator = transform.FindChild("Indicator").renderer.material;
        indicator.mainTextureOffset = new Vector2(0.5f, 0);
        timeStarted = Time.time;
    }

    void Update()
    {
        // Blinking starts after the arming second and updates at most every 0.1 s. (int)(t*2 % 2)
        // alternates each half second: at t = 3.2 it gives 0 and shows the halo, and at t = 3.6 it
        // gives 1 and hides it.
        if (Time.time > timeStarted + 1 && Time.time > lastTimeUpdate + 0.1f)
        {
            lastTimeUpdate = Time.time;
            var flash = (int)(Time.time * 2 % 2);
            halo.SetActive(flash == 0);
            indicator.mainTextureOffset = new Vector2(flash * 0.5f, 0);
        }
        if (Time.time > timeStarted + 10)
            OnTriggerEnter(collider);
    }

    void OnTriggerEnter(Collider col)
    {
        // Contacts in the first second after spawning are ignored, which keeps the mine from
        // firing immediately.
        if (Time.time > timeStarted + 1)
        {
            // 3 << 10 sets bits 10 and 11, so only colliders on those two layers are gathered.
            Collider[] blasted = Physics.OverlapSphere(transform.position, 10, 3 << 10);
            Destroy(Instantiate(explodeFab, transform.position, Quaternion.identity), 1);
            for (int i = 0; i < blasted.Length; i++)
            {
                // The push points away from the mine and is lifted 3 units upward. The torque is
                // the force reversed, so hit bodies both fly off and tumble.
                Vector3 force = (blasted[i].transform.position - transform.position + Vector3.up * 3) * 800000;
                Rigidbody rigidbody = blasted[i].transform.GetComponentInParent<Rigidbody>();
                if (rigidbody)
                {
                    rigidbody.AddForce(force);
                    rigidbody.AddTorque(-force);
                    rigidbody.SendMessage("DropBall", SendMessageOptions.DontRequireReceiver);
                }
            }
            timeStarted = Time.time;
            // The component is removed at once, so no later Update or trigger can explode the mine
            // again. The object itself follows 0.1 s later.
            Destroy(this);
            Destroy(gameObject, 0.1f);
        }
    }
}

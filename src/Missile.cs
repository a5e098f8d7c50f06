/*
 * Flies a launched missile. It detaches from its launcher, gets an initial kick along its up axis,
 * then keeps thrusting and, if it has a target, turns gradually towards a point one unit above it.
 * It spins its first child for effect. It explodes after ten seconds or when it hits something
 * that is neither its launcher's rigidbody nor a collider tagged Ball, throwing the struck
 * rigidbody and sending it DropBall.
 */
using UnityEngine;

public class Missile : MonoBehaviour
{
    [HideInInspector]
    public Transform target;

    float timeLaunched;

    Rigidbody rigid;
    Transform t, s, root;

    void Start()
    {
        t = transform;
        s = t.GetChild(0);
        rigid = rigidbody;
        timeLaunched = Time.time;
        // The transform two levels up is remembered before detaching, so that collisions with it
        // can be ignored later.
        root = t.parent.parent;
        t.parent = null;
        rigid.AddForce(t.up * 1000);
    }

    void FixedUpdate()
    {
        if (target)
            t.up = Vector3.Lerp(t.up, target.position + Vector3.up - t.position, Mathf.Min((Time.time - timeLaunched) / 50, 0.5f));
        rigid.AddForce(t.up * 130);
        s.localRotation = Quaternion.Euler(0, Time.time * 500, 0);
        if (Time.time > timeLaunched + 10)
        {
            Manager.me.CreateExplosion(t.position, Vector3.one * 0.5f);
            Destroy(gameObject);
        }
    }

    void OnCollisionEnter(Collision col)
    {
        Rigidbody rigidbody = col.collider.transform.GetComponentInParent<Rigidbody>();
        // A hit counts as the missile's own when the collider's owning rigidbody sits on the
        // remembered root transform.
        bool ownPart = rigidbody && rigidbody.transform.Equals(root);
        if (!ownPart && !col.collider.CompareTag("Ball"))
        {
            Manager.me.CreateExplosion(t.position, Vector3.one * 0.5f);
            Destroy(gameObject);
            // The force is lifted 7 units upward and scaled by 1,000,000; the torque is the same
            // vector reversed.
            Vector3 force = (col.transform.position - t.position + Vector3.up * 7) * 1000000;
            if (rigidbody)
            {
                rigidbody.AddForce(force);
                rigidbody.AddTorque(-force);
                rigidbody.SendMessage("DropBall", SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}

/*
 * Tracks a thrown ball. It must pass basket triggers in order 1, 2, 3 to score for its shooter's
 * CarScript. It plays a bounce sound on hits faster than 2, and it is replaced by a new ball at
 * Manager's start point once it leaves the play area.
 */
using UnityEngine;

public class BallInfo : MonoBehaviour
{
	[HideInInspector]
	public float distance;
	[HideInInspector]
	public GameObject shooter;
	[HideInInspector]
	public int inOrder;
	
	public AudioSource bounce;
	public Transform t;
	private void Start ()
	{
		t = transform;
	}

	private void OnEnable()
	{
		rigidbody.WakeUp();
	}
	
	private void OnTriggerEnter (Collider col)
	{
		if (shooter && col.CompareTag("Basket"))
		{
			int no = col.GetComponent<BasketChecker>().order;
			// Out-of-order triggers are ignored; for example, from inOrder 1 only a checker with
			// order 2 advances it.
			if (no == inOrder + 1)
			{
				inOrder = no;
				if (inOrder == 3)
				{
					shooter.GetComponent<CarScript>().BasketIn(col.transform, this);
				}
			}
		}
	}

	private void OnCollisionEnter (Collision col)
	{
		if (bounce && !bounce.isPlaying && bounce.enabled)
		{
			if (rigidbody.velocity.magnitude > 2)
			{
				bounce.Play();
			}
		}
	}

	private void Update ()
	{
		Vector3 x = t.position;
		if (x.y < -5 || x.z > 21 || x.z < -52 || x.x > 43 || x.x < -46) {
			Destroy(gameObject);
			Manager.me.CreateBall(Manager.me.ballZeroPos.position);
		}
	}
}

/*
 * Spins its first child and takes in the first tagged ball that enters, after a one-second wait
 * from start or Reset. On that catch it shows a ball model on the child, sends CatchTheBall to the
 * child's grandparent, destroys the incoming ball and tints red. Reset turns it grey and lets it
 * take a ball again, while ShootAvailable turns it green.
 */
using UnityEngine;

public class Basket : MonoBehaviour
{
	private Transform t;
	private float timeStarted;
	private Material mat;
	private bool hasBall = false;
	private void Start ()
	{
		t = transform.GetChild(0);
		timeStarted = Time.time;
		mat = t.renderer.material;
	}

	private void Update ()
	{
		t.Rotate(0, Time.deltaTime * 100, 0, Space.Self);
	}

	private void Reset ()
	{
		timeStarted = Time.time;
		mat.SetColor("_TintColor", Color.grey);
		hasBall = false;
	}
	private void ShootAvailable ()
	{
		mat.SetColor("_TintColor", Color.green);
	}

	private void OnTriggerEnter (Collider col)
	{
		if (Time.time > timeStarted + 1)
		{
			if (col.CompareTag("Ball"))
			{
				if (!hasBall)
				{
					Transform ballPart = t.FindChild("Ball");
					ballPart.position = col.transform.position;
					ballPart.gameObject.AddComponent<SnapTo>();
					ballPart.gameObject.SetActive(true);
					hasBall = true;
					col.transform.parent = null;
					t.parent.parent.SendMessage("CatchTheBall");
					// Untagging first stops tag checks later in this frame from matching the ball,
					// because Destroy takes effect at the end of the frame.
					col.tag = "Untagged";
					Destroy(col.gameObject);
					mat.SetColor("_TintColor", Color.red);
					AudioSource audio = GetComponent<AudioSource>();
					if (Statics.soundfx && audio) {
						audio.Play();
					}
				}
			}
		}
	}
}

/*
 * Fades in a red or green halo over two seconds, with alpha rising from 0 to 1, then removes this
 * component and leaves the light at its last color.
 */
using UnityEngine;
using System.Collections;

public class ActivateIn : MonoBehaviour
{
	[HideInInspector]
	public bool isGreen = false;
	public Light halo;

	private void Start ()
	{
		StartCoroutine(WaitToTurnRed());
	}

	private IEnumerator WaitToTurnRed ()
	{
		float t = Time.time;
		halo.gameObject.SetActive(true);
		while (Time.time < t + 2) {
			// isGreen is read on each frame, so setting it during the fade changes the color at
			// once.
			Color col = isGreen ? Color.green : Color.red;
			col.a = (Time.time - t) / 2f;
			halo.color = col;
			yield return 0;
		}
		Destroy(this);
	}

	private void OnDestroy ()
	{
		StopCoroutine(WaitToTurnRed());
	}
}

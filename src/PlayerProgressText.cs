/*
 * Shows a floating message. ShowText restarts a fade-in that holds for timeToShow seconds and then
 * fades out. At the same time the canvas eases toward textPos and faces the viewer.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class PlayerProgressText : MonoBehaviour {

	public GameObject canvas;
	public Text progress;
	public Transform head;
	public Transform textPos;
	private CanvasGroup cg;
	private Transform myTrans;
	public float fadeSpeed = 1f;
	public float timeToShow = 3f;
	public float smoothing = 0.5f;

	void Start () {
	
		cg = canvas.GetComponent<CanvasGroup> ();
		myTrans = canvas.GetComponent<Transform> ();
		ShowText ("Find four parts to fix your car.");
	}

	public void ShowText(string text)
	{
		progress.text = text;
		FadeIn ();
	}

	private void FadeIn()
	{
		// Stops any running fade or follow, so a new message starts from the current alpha instead
		// of competing fades.
		StopAllCoroutines ();
		StartCoroutine ("FadeInn");
		StartCoroutine ("UpdatePosition");
	}

	IEnumerator FadeInn()
	{
		while (cg.alpha < 1) 
		{
			// With fadeSpeed 1, a fade from 0 takes about one second.
			cg.alpha += Time.deltaTime * fadeSpeed;
			yield return null;
		}

		yield return new WaitForSeconds (timeToShow);
		FadeOut ();
	}

	IEnumerator UpdatePosition()
	{
		float time = 0;
		// After 2 × timeToShow seconds (6 by default), the canvas stops following even if it is
		// still visible.
		while(time < timeToShow * 2)
		{
			time += Time.deltaTime;
			//rotation
			myTrans.rotation = Quaternion.LookRotation(myTrans.position - head.position);
			// Each frame covers a fraction of the remaining distance, for example 0.5 × 0.02 = 1%,
			// so the canvas eases in rather than arriving on time.
			myTrans.position = Vector3.Lerp (myTrans.position, textPos.position, Time.deltaTime * smoothing);
			yield return null;
		}
	}

	private void FadeOut()
	{
		StartCoroutine ("FadeOutt");
	}

	IEnumerator FadeOutt()
	{
		while (cg.alpha > 0) {
			cg.alpha -= Time.deltaTime * fadeSpeed;
			yield return null;
		}

		yield return null;
	}
}

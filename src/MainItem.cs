/*
 * Makes a part spin about its up axis at rotSpeed degrees per second. Interact gives it to the
 * player's PlayerHoldObj and shows a return prompt.
 */
using UnityEngine;

public class MainItem : MonoBehaviour, IInteractable {

	private Transform trans;
	public GameObject player;
	public float rotSpeed = 2f;
	private PlayerHoldObj holdObj;
	private PlayerProgressText progressText;

	// Use this for initialization
	void Start () {
	
		trans = GetComponent<Transform> ();
		holdObj = player.GetComponent<PlayerHoldObj> ();
		progressText = player.GetComponent<PlayerProgressText> ();
	}
	
	public void Interact()
	{
		holdObj.HoldItem (gameObject);
		progressText.ShowText ("Take this part back to the tent");
	}

	void Update()
	{
		trans.Rotate (Vector3.up * (Time.deltaTime * rotSpeed));
	}
}

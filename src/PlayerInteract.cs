/*
 * When there is no controller a mouse click interacts, and with a controller the Interact button
 * does. Either way a 3-unit ray is cast along the camera's forward against mask, and a hit tagged
 * Interactable has its IInteractable called.
 */
using UnityEngine;

public class PlayerInteract : MonoBehaviour {

	public static PlayerInteract instance;
	public Camera CameraFacing;
	/// <summary>
	/// Mask for interactable layer it is on
	/// </summary>
	public LayerMask mask;
	private bool hasController;
	public float smoothing = 1;

	void Start()
	{
		instance = this;
		// Read only once, so changing the setting later doesn't switch the input used.
		hasController = Settings.instance.controller;
	}

	void Update () {

		if (!hasController && Input.GetMouseButtonDown(0))
		{
			Interact ();
		}
		else if (hasController && TeamUtility.IO.InputManager.GetButtonDown ("Interact", TeamUtility.IO.PlayerID.One))
		{
			Interact ();
		}
	}

	private void Interact()
	{
		
		RaycastHit hit;

		if (Physics.Raycast (new Ray (CameraFacing.transform.position, CameraFacing.transform.rotation * Vector3.forward), out hit, 3f, mask))
		{
			if (hit.transform.tag == "Interactable")
				hit.transform.GetComponent<IInteractable>().Interact();
		}
	}

}

/*
 * Carries at most one item, parented to holdPos with physics frozen and its tag cleared so
 * PlayerInteract ignores it. Dropping at base reports a collected part.
 */
using UnityEngine;

public class PlayerHoldObj : MonoBehaviour {

	public Transform holdPos;
	public GameObject heldItem;

	public void HoldItem(GameObject item)
	{
		// A second pickup is ignored while an item is held.
		if (heldItem != null)
			return;

		heldItem = item;
		item.transform.parent = holdPos;
		item.tag = "Untagged";
		item.GetComponent<Rigidbody> ().isKinematic = true;
		item.transform.localPosition = Vector3.zero;
		item.transform.localRotation = Quaternion.Euler (0, 0, 0);
	}

	public void DropItem(bool atBase)
	{
		if (heldItem == null)
			return;
			
		Drop (atBase);
	}

	private void Drop(bool atBase)
	{
		if (atBase)
			GameManager.instance.PartCollected ();

		heldItem.transform.parent = null;
		// An item dropped at base stays untagged and can't be picked up again.
		if (!atBase)
			heldItem.tag = "Interactable";
		heldItem.GetComponent<Rigidbody> ().isKinematic = false;
		heldItem = null;
	}

}

using UnityEngine;
public class VRHeadFollow : MonoBehaviour {
    // Index head to this target
    public Transform viewTarget;
	private Animator anim;
	// Use this for initialization
	void Start () {
		anim = GetComponent<Animator> ();
	}
	
	/// <summary>
	/// Runs only for Animator layers with IK Pass enabled. A weight of 1 turns the head fully
	/// toward the target.
	/// </summary>
	void OnAnimatorIK (int layerIndex) {
		if (viewTarget)
		{
			// look at target
			anim.SetLookAtPosition (viewTarget.position);
			anim.SetLookAtWeight (1.0f);
		}
	}
}

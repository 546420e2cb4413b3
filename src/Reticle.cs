using UnityEngine;

public class Reticle : MonoBehaviour {

	/// <summary>
	/// The last Reticle to run Start becomes the shared instance.
	/// </summary>
	public static Reticle instance;
    public Camera CameraFacing;
    //focus
    public float growSize;
    public float growSpeed;
    private Vector3 originalScale;
    private Transform myTrans;
    private Renderer rendr;
    

    /// <summary>
    /// True while the gaze is not on a usable object within range.
    /// </summary>
    public bool notRendered {
        get {
            return !rendr.enabled;
        }
    }

    void Start() {
        instance = this;
        originalScale = transform.localScale;
        myTrans = GetComponent<Transform>();
        rendr = GetComponent<Renderer>();
    }

    void Update() {

        if(CameraFacing == null){
            return;
        }
        RaycastHit hit;
        if (Physics.Raycast(new Ray(CameraFacing.transform.position, CameraFacing.transform.rotation * Vector3.forward), out hit))
        {
            float distance = hit.distance;
            //scaling reticle
            if (hit.transform.tag == "Interactable" || hit.transform.tag == "UI")
            {
                //max distance that displays reticle
                if (distance < 2)
                {
                    // Shown only for objects tagged Interactable or UI that are closer than 2
                    // units.
                    rendr.enabled = true;
                }
                else
                {
                    rendr.enabled = false;
                }
            }
            else {
                rendr.enabled = false;
            }
        }
        else {
            // RaycastHit is a struct, so this sets only the local copy. It places the reticle near
            // the far plane, where nothing usable is targeted, so it is hidden.
            hit.distance = CameraFacing.farClipPlane * .95f; //if no object, to the end of screen
            rendr.enabled = false;
        }

        //change reticle position
        myTrans.position = CameraFacing.transform.position + CameraFacing.transform.forward * hit.distance;
        myTrans.LookAt(CameraFacing.transform.position); //pointed towards user
        // LookAt points the forward axis at the camera, so the reticle is turned around to show
        // its front face.
        myTrans.Rotate(0f, 180f, 0f); //facing opposite way
        // Scale grows with distance so the reticle keeps the same apparent size. For example, a
        // scale of 0.01 at distance 2 gives 0.02, plus a pulse between 0 and growSize * 2.
        myTrans.localScale = originalScale * hit.distance + Vector3.one * Mathf.PingPong(Time.time / growSpeed * hit.distance, growSize * hit.distance);
    }
}

using UnityEngine;
using System.Collections;
using UnityEngine.Networking;
using System.Collections.Generic;


/// <summary>
/// Sends the local camera's pitch and yaw to the server, which stores them in a SyncVar; the other
/// clients then ease their copy of this head toward the received angles.
/// </summary>
public class PlayerSyncRotation : NetworkBehaviour {

    //Cameras SyncVar
    [SyncVar(hook = "OnCamRotSynced")]
    private Vector2 syncCamRotation;

    //Cameras raw transform
    [SerializeField]
    Transform camTransform;
 
    //Our last camRot. We keep track of this to see if it has changed,
    //and decide to send the Command if it has
    private Vector2 lastCamRot;

    /// <summary>
    /// Used as the Lerp factor per frame. At 60 fps, 20 * (1/60) ≈ 0.33, so about a third of the
    /// remaining gap is closed each frame. Quaternion.Lerp clamps the factor to 1, which snaps.
    /// </summary>
    private float lerpRate = 20f;

    /// <summary>
    /// In degrees. A new rotation is sent only when pitch or yaw differs from the last sent value
    /// by more than this.
    /// </summary>
    private float threshold = 0.3f;

    //A list of camera rotations that is provided to the camera
    //for Historical Lerping between camera rotations.
    private List<Vector2> syncCamRotList = new List<Vector2>();
   

    //The amount from the latest SyncVar camRot we must be from the newest camRot 
    //in order to get a new rotation from the Queue

    //For exanmple, if we are at camRot 12.0f, and our closeEnough
    //is 0.4f, we will recieve the next camRot from the list
    //once we hit 11.6 or 12.4. That way we aren't too close to
    //the newest camRot we have received, which might in some
    //cases produce a tiny jerk or not be smooth
    [SerializeField]
    private bool useHistoricalInterpolation = false;
    /// <summary>
    /// Also in degrees, compared against localEulerAngles, which Unity reports in the range 0 to
    /// 360.
    /// </summary>
    private float closeEnough = 0.4f;

    //Update() is used to interpolate between the camRot currently set,
    //and the one we want to get to (either provided by Historical Lerping,
    //or on the newest camRot we have recieved via SyncVar)
    void Update () {
        LerpRotations();
    }

    void FixedUpdate() {
        // Sending from FixedUpdate ties the send rate to the fixed timestep rather than to the
        // frame rate.
        TransmitRotations();
    }

    void LerpRotations() {
        // The local player's own camera is driven by its headset, so only remote copies are
        // lerped.
        if (!isLocalPlayer) {
            if (useHistoricalInterpolation) {
                HistoricalInterpolation();
            }
            else {
                OrdinaryLerping();
            }
            
        }
    }

    //Historical Interpolation lerps between several camera rotations
    void HistoricalInterpolation () {
        if (syncCamRotList.Count > 0) {
            //Lerp our camRot to reach the new closest camRot that we have
            LerpCamRot(syncCamRotList[0]);

            //If we are close enough, remove it from the list and lerp to the next one
            Vector3 camRot = camTransform.localEulerAngles;
            if (Mathf.Abs(camRot.x - syncCamRotList[0].x) < closeEnough &&
                Mathf.Abs(camTransform.localEulerAngles.y - syncCamRotList[0].y) < closeEnough) {
                // At most one queued rotation is consumed per frame.
                syncCamRotList.RemoveAt(0);
            }
        }
    }

    void OrdinaryLerping() {
        LerpCamRot(syncCamRotation);
    }


    void LerpCamRot (Vector2 rotAngle) {
        //Lerps camera's X and Y rotation
        Vector3 camRot = new Vector3(rotAngle.x, rotAngle.y, 0);
        camTransform.localRotation = Quaternion.Lerp(camTransform.localRotation,
            Quaternion.Euler(camRot), lerpRate * Time.deltaTime);
    }

    [Command]
    void CmdProvideRotationsToServer(Vector2 camRot) {
        // This runs on the server. Assigning the SyncVar sends the value to the clients and runs
        // the hook there.
        syncCamRotation = camRot;
    }

    [Client]
    void TransmitRotations() {
        if (isLocalPlayer) {
            //We must use the camera's localEulerAngles. This is because the camera has a parent
            //and we must send a local variable that doesn't factor in the rotation of the player itself
            if (CheckIfBeyondThreshold(camTransform.localEulerAngles.x, lastCamRot.x) || 
                CheckIfBeyondThreshold(camTransform.localEulerAngles.y, lastCamRot.y)) {


                // The reference value is updated only when a send happens, so slow drift adds up
                // until it passes the threshold.
                lastCamRot = new Vector2(camTransform.localEulerAngles.x, camTransform.localEulerAngles.y);
                CmdProvideRotationsToServer(lastCamRot);
            }
        }
    }

    bool CheckIfBeyondThreshold(float rot1, float rot2) {
        if (Mathf.Abs(rot1 - rot2) > threshold) {
            return true;
        } else {
            return false;
        }
    }

    [Client]
    void OnCamRotSynced(Vector2 latestCamRot) {
        // With a hook set, UNet does not assign the SyncVar itself, so the hook must store the
        // value.
        syncCamRotation = latestCamRot;
        // Queued for HistoricalInterpolation, which consumes the list from the front.
        syncCamRotList.Add(syncCamRotation);
    }
}

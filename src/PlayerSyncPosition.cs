using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Sends the local player's position to the server, which stores it in a SyncVar; the other
/// clients then ease their copy of this player toward the received position.
/// </summary>
public class PlayerSyncPosition : NetworkBehaviour {

    [SyncVar(hook = "OnPosSynced")]
    private Vector3 syncPos;

    [SerializeField]
    Transform myTransform;

    private Vector3 lastPos;

    private float lerpRate = 15f;

    /// <summary>
    /// In units. A new position is sent only when the player has moved farther than this from the
    /// last sent position.
    /// </summary>
    private float threshold = 0.1f;

    void Update () {
        LerpPosition();
    }

    void FixedUpdate() {
        TransmitPosition();
    }

    void LerpPosition() {
        if (!isLocalPlayer) {
            myTransform.position = Vector3.Lerp(myTransform.position, syncPos, Time.deltaTime * lerpRate);
        }
    }

    [Command]
    void CmdProvidePositionToServer(Vector3 pos) {
        syncPos = pos;
    }

    [Client]
    void TransmitPosition() {
        if (isLocalPlayer && Vector3.Distance(myTransform.position, lastPos) > threshold) {
            lastPos = myTransform.position;
            CmdProvidePositionToServer(lastPos);
        }
    }

    [Client]
    void OnPosSynced(Vector3 latestPos) {
        syncPos = latestPos;
    }
}

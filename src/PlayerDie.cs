/*
 * KillMe sends a server command that calls an RPC on every client. The local player hides its body
 * and stops syncing, interacting and showing the reticle, while other clients deactivate the
 * object.
 */
using UnityEngine;
using UnityEngine.Networking;

public class PlayerDie : NetworkBehaviour {

    public GameObject head, body;

    public void KillMe()
    {
        CmdKillThisPlayer();
    }

    [Command]
    void CmdKillThisPlayer()
    {
        RpcDisablePlayer();
    }

    [ClientRpc]
    void RpcDisablePlayer()
    {
        if (isLocalPlayer)
        {
            body.SetActive(false);
            GetComponent<PlayerSyncPosition>().enabled = false;
            GetComponent<PlayerSyncRotation>().enabled = false;
            GetComponent<PlayerInteract>().enabled = false;
            // Removing the tag clears whatever tag the player object had.
            gameObject.tag = "Untagged";
            Reticle.instance.gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}

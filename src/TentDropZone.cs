using UnityEngine;

/// <summary>
/// The tent's trigger: a player entering it hands in the part it carries.
/// </summary>
public class TentDropZone : MonoBehaviour {

    void OnTriggerEnter(Collider o) {
        if (o.tag == "Player") {
            PlayerHoldObj holder = o.GetComponent<PlayerHoldObj>();
            if (holder != null)
                holder.DropItem(true);
        }
    }
}

/*
 * Blends the mixer to snapshot over time seconds when a Player-tagged collider enters.
 */
using UnityEngine;
using UnityEngine.Audio;

public class SnapshotTransition : MonoBehaviour {

    public AudioMixerSnapshot snapshot;
    public float time = 1;

    void OnTriggerEnter(Collider o) {
        if (o.tag == "Player") {
            snapshot.TransitionTo(time);
        }
    }
}

/*
 * Turns this object toward the main camera's horizontal heading. Start swings it once around the
 * world origin, then Update eases its rotation toward the camera's yaw.
 */
using UnityEngine;

public class Rotator : MonoBehaviour {

    private const float SLERP_CONSTANT = 4.0f;

    void Start()
    {
        Vector3 headingPlanar = new Vector3(Camera.main.transform.forward.x, 0, Camera.main.transform.forward.z);
        float angle = Mathf.Atan2(headingPlanar.x, headingPlanar.z);

        transform.RotateAround(Vector3.zero, Vector3.up, angle * Mathf.Rad2Deg);
    }

    void Update()
    {
        Vector3 headingPlanar = new Vector3(Camera.main.transform.forward.x, 0, Camera.main.transform.forward.z);
        float angle = Mathf.Atan2(headingPlanar.x, headingPlanar.z) * Mathf.Rad2Deg;
        Quaternion angleAdjust = Quaternion.AngleAxis(angle, Vector3.up);

        // The blend factor is deltaTime * 4, about 0.067 per frame at 60 fps, so each frame closes
        // part of the remaining gap.
        transform.rotation = Quaternion.Slerp(transform.rotation, angleAdjust, Time.deltaTime * SLERP_CONSTANT);
    }
}

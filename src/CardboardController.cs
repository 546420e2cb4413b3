/*
 * Moves the player rig each frame, either from gamepad axes read through TeamUtility's
 * InputManager or, when Settings reports no controller, through AutoWalk's trigger or gaze
 * walking. Both paths move the rig horizontally along the head's view and play alternating left
 * and right footstep clips on one shared timer. isWalking is the shared state: AutoWalk flips it,
 * the controller path overwrites it every frame, and Walking() toggles it from outside. Update
 * then uses isWalking to turn the body to the camera's yaw. Escape raises GameOver in either mode.
 */
using UnityEngine;

public class CardboardController : MonoBehaviour
{
    //-------------------------------------------------------------------------
    // Private Constants
    //-------------------------------------------------------------------------
    private const int RIGHT_ANGLE = 90;

    //-------------------------------------------------------------------------
    // Variables
    //-------------------------------------------------------------------------
    [HideInInspector]
    public bool isWalking; //whether or not the user is currently walking

    public GameObject head;

    [Tooltip("With this speed the player will move.")]
    public float speed;

    [Tooltip("Activate this checkbox if the player shall move when the Cardboard trigger is pulled.")]
    public bool walkWhenTriggered;

    [Tooltip("Activate this checkbox if the player shall move when he looks below the threshold.")]
    public bool walkWhenLookDown;

    [Tooltip("This has to be an angle from 0° to 90°")]
    public double thresholdAngle;

    [Tooltip("Activate this Checkbox if you want to freeze the y-coordiante for the player. For example in the case of you have no collider attached to your CardboardMain-GameObjectand you want to stay in a fixed level.")]
    public bool freezeYPosition;

    [Tooltip("This is the fixed y-coordinate.")]
    public float yOffset;

    public bool hasSound;
    public AudioClip[] lFoot;
    public AudioClip[] rFoot;
    /// <summary>
    /// Seconds since the last footstep clip. It is not reset when walking stops, so a resumed walk
    /// continues from the leftover time.
    /// </summary>
    private float timer;
    /// <summary>
    /// Flipped before each clip plays, so starting from false the first step uses lFoot.
    /// </summary>
    private bool playLeft;
    /// <summary>
    /// Seconds between footstep clips. At 60 fps, 0.6 s passes after about 37 frames.
    /// </summary>
    public float footstepSpeed = 0.6f;
    private AudioSource source;

    [SerializeField]
    private Animator anim;
    public Transform body;

    void Start()
    {
        source = GetComponent<AudioSource>();

        // Settings.instance must already exist here, and nothing in this class reactivates the
        // body.
        if (!Settings.instance.showBody)
            body.gameObject.SetActive(false);
    }

    public void Walking()
    {
        // In controller mode Update overwrites this toggle on the next frame.
        isWalking = !isWalking;
    }

    void Update()
    {

        if (!Settings.instance.controller)
        {
            AutoWalk();
        }
        else
        {
            // Only the sign of each axis is used below, so x = 0.3 becomes 1 and x = -0.05 becomes
            // -1.
            float x = TeamUtility.IO.InputManager.GetAxis("Horizontal", TeamUtility.IO.PlayerID.One);
            float z = TeamUtility.IO.InputManager.GetAxis("Vertical", TeamUtility.IO.PlayerID.One);

            Vector2 dir = Vector2.zero;
            if (x > 0)
                dir.x = 1;
            else if (x < 0)
                dir.x = -1;
            if (z > 0)
                dir.y = 1;
            else if (z < 0)
                dir.y = -1;

            // Transform
            Vector3 forward = new Vector3(-head.transform.forward.x, 0, -head.transform.forward.z).normalized;
            // Normalizing keeps diagonal input as fast as straight input: dir (1, 1) with speed 2
            // and a 0.02 s frame still moves 0.04 units.
            Vector3 movement = (forward * dir.y + head.transform.right * dir.x).normalized * speed * Time.deltaTime;
            // Removes the vertical part that head.transform.right has when the head is rolled,
            // which can leave the step slightly shorter than speed times deltaTime.
            movement.y = 0;
            // Translate moves in local space by default. Applying the inverse of the rig's yaw
            // makes the world-space movement come out right when the rig turns only about y.
            Quaternion rotation = Quaternion.Euler(new Vector3(0, -transform.rotation.eulerAngles.y, 0));
            transform.Translate(rotation * movement);

            if (dir.magnitude > 0)
            {
                isWalking = true;
                anim.SetFloat("Speed", 1);

                if (hasSound)
                {
                    timer += Time.deltaTime;
                    // The reset discards any overshoot past footstepSpeed.
                    if (timer > footstepSpeed)
                    {
                        timer = 0;
                        playLeft = !playLeft;
                        if (playLeft)
                            source.PlayOneShot(lFoot[Random.Range(0, lFoot.Length)]);
                        else
                            source.PlayOneShot(rFoot[Random.Range(0, rFoot.Length)]);
                    }
                }
            }
            else
            {
                isWalking = false;
                anim.SetFloat("Speed", 0);
            }
        }

        if (Input.GetKeyDown(KeyCode.Escape))
            EventManager.TriggerEvent("GameOver");

        // Only the camera's yaw is copied, so the body turns with the view but never tilts.
        if (isWalking)
            body.rotation = Quaternion.Euler(0, Camera.main.transform.rotation.eulerAngles.y, 0);
    }

    //-------------------------------------------------------------------------
    // AutoWalk logic
    //-------------------------------------------------------------------------
    void AutoWalk()
    {

        // In trigger-only mode each mouse press toggles walking and sets the animator Speed. The
        // look-down branches below leave the animator unchanged.
        if (walkWhenTriggered && !walkWhenLookDown && !isWalking && Input.GetMouseButtonDown(0))
        {
            isWalking = true;
            anim.SetFloat("Speed", 1);
        }
        else if (walkWhenTriggered && !walkWhenLookDown && isWalking && Input.GetMouseButtonDown(0))
        {
            isWalking = false;
            anim.SetFloat("Speed", 0);
        }


        if (walkWhenLookDown && !walkWhenTriggered && !isWalking)
        {
            // Unity reports looking down as pitch 0 to 90 and looking up as about 270 to 360. With
            // a threshold of 30, pitch 45 starts walking and pitch 350 does not.
            if (head.transform.eulerAngles.x >= thresholdAngle && head.transform.eulerAngles.x <= RIGHT_ANGLE)
            {
                isWalking = true;
            }

        }
        else if (walkWhenLookDown && !walkWhenTriggered && isWalking)
        {
            // With a threshold of 30, pitch 20 or pitch 350 stops the walk.
            if (head.transform.eulerAngles.x <= thresholdAngle || head.transform.eulerAngles.x >= RIGHT_ANGLE)
            {
                isWalking = false;
            }
        }

        // With both options on, the trigger branches above are skipped and only pitch matters.
        if (walkWhenLookDown && walkWhenTriggered && !isWalking)
        {
            if (head.transform.eulerAngles.x >= thresholdAngle && head.transform.eulerAngles.x <= RIGHT_ANGLE)
            {
                isWalking = true;
            }

        }
        else if (walkWhenLookDown && walkWhenTriggered && isWalking)
        {

            if (head.transform.eulerAngles.x <= thresholdAngle || head.transform.eulerAngles.x >= RIGHT_ANGLE)
            {
                isWalking = false;
            }
        }

        // Only movement and footsteps wait for isWalking; the y freeze below runs on every
        // AutoWalk call, so the controller path never pins y.
        if (isWalking)
        {
            // At pitch exactly 90 this flattened vector is zero and the rig does not move.
            Vector3 forward = new Vector3(head.transform.forward.x, 0, head.transform.forward.z);
            Vector3 tmp = (forward.normalized) * speed * Time.deltaTime;

            Quaternion rotation = Quaternion.Euler(new Vector3(0, -transform.rotation.eulerAngles.y, 0));
            transform.Translate(rotation * tmp);

            if (hasSound)
            {
                timer += Time.deltaTime;
                if (timer > footstepSpeed)
                {
                    timer = 0;
                    playLeft = !playLeft;
                    if (playLeft)
                        source.PlayOneShot(lFoot[Random.Range(0, lFoot.Length)]);
                    else
                        source.PlayOneShot(rFoot[Random.Range(0, rFoot.Length)]);
                }
            }
        }

        //Y Position frozen here
        if (freezeYPosition == true)
            transform.position = new Vector3(transform.position.x, yOffset, transform.position.z);
    }
}

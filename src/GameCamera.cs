using UnityEngine;

/// <summary>
/// Has two modes: before the shot it sits behind the ball facing the aim stick, and while tracking
/// it follows the ball at a fixed pitch.
/// </summary>
public class GameCamera : MonoBehaviour
{
    [SerializeField]
    public bool isTracking = false;

    public GameObject aimStick;

    /// <summary>
    /// Higher values make the camera catch up with the ball faster; the lerp factor is scaled by
    /// frame time.
    /// </summary>
    private float lerpSpeed = 5f;
    private Vector3 offsetPreShot = new Vector3(0, 2f, -5f);
    private Vector3 offsetTracking = new Vector3(0, 3f, -6.5f);
    private float fieldOfViewPreShot = 40.0f;
    private float fieldOfViewTracking = 60.0f;
    public float desiredAimHeight = 10f;

    private Vector3 positionPreShot = new Vector3(0, 0, 0);
    private Quaternion rotationPreShot = new Quaternion(0, 0, 0, 1);
    private float trackingAngle = 12f;

    public float tiltSpeed = 1f;
    public float maxTiltAngle = 180f;

    private GameObject target;
    private Camera camera;
    private Rigidbody targetRb;

    public GameObject aimTarget;
    public float horizontalOffset = 0;
    /// <summary>
    /// The unmodified projection is rebuilt every frame from the current field of view, so the
    /// horizontal shift never piles up and the tracking field of view takes effect.
    /// </summary>
    private Matrix4x4 originalProj;

    // Start is called before the first frame update
    void Start()
    {
        camera = gameObject.GetComponent<Camera>();
        camera.fieldOfView = fieldOfViewPreShot;
        originalProj = camera.projectionMatrix;
    }

    private GameObject golfBall;
    private Quaternion targetRotation;
    private Quaternion travelRotation;
    private Quaternion lookRot;

    private float maxTiltApplied = 0f;

    private float initialYAngle;
    private Vector3 initialForward;

    // Update is called once per frame
    void LateUpdate()
    {
        // An assigned projection ignores later field of view changes until it is reset.
        camera.ResetProjectionMatrix();
        originalProj = camera.projectionMatrix;
        Matrix4x4 modifiedProj = originalProj;

        if (isTracking == true && target != null)
        {
            if (targetRb == null)
            {
                Debug.LogError("Rigidbody was not found on tracking object!");
                return;
            }

            Quaternion rotation = travelRotation;

            // Apply the fixed tracking pitch
            Vector3 euler = rotation.eulerAngles;
            // Yaw comes from the launch direction; pitch is forced to 12 degrees.
            euler.x = trackingAngle;
            rotation.eulerAngles = euler;

            Vector3 desiredPosition = target.transform.position + rotation * offsetTracking;
            // The camera never drops below 3 units over the ball, e.g. a ball at y 2 keeps the
            // camera at y 5 or higher.
            float minY = target.transform.position.y + offsetTracking.y;

            if (desiredPosition.y < minY)
            {
                desiredPosition.y = minY;
            }

            transform.position = Vector3.Lerp(transform.position, desiredPosition, lerpSpeed * Time.deltaTime);

            // Calculate look direction
            Quaternion tiltRotation = Quaternion.AngleAxis(12.0f, Vector3.right); // Slightly tilt camera down
            // Adds a further 12 degree downward tilt on top of the pitched rotation.
            transform.rotation = rotation * tiltRotation;
        }
        else
        {
            RotateCamera();
            // Shift viewport horizontally in clip space
            modifiedProj.m02 -= horizontalOffset;
        }

        // Scales the aim stick with distance and field of view so it keeps about the same height
        // on screen.
        if (aimStick != null)
        {
            float distance = Vector3.Distance(aimStick.transform.position, transform.position);

            // Convert vertical FOV to radians for the tan() function
            float fovRadians = camera.fieldOfView * 0.5f * Mathf.Deg2Rad;

            // Calculate the necessary average size (A) to maintain the desired screen height (H_screen)

            // Formula: A = 10 * D * tan(FOV / 2) * (H_screen / Screen.height)
            float desiredAverageSize = 10.0f * distance * Mathf.Tan(fovRadians) * (desiredAimHeight / Screen.height);

            // Apply the new scale
            aimStick.transform.localScale = new Vector3(
                desiredAverageSize,
                2.0f,
                desiredAverageSize
            );
        }

        // Assigned every frame, so tracking mode always gets the unshifted projection.
        camera.projectionMatrix = modifiedProj;
    }

    public void ResetTracking(GameObject golfBallObj, Vector3 resetPosition)
    {
        golfBall = golfBallObj;
        isTracking = false;
        positionPreShot = resetPosition;
        transform.rotation = Quaternion.identity;
        transform.position = resetPosition + offsetPreShot;
        target = null;
        targetRb = null;

        camera.fieldOfView = fieldOfViewPreShot;

        // Initial direction (world forward)
        initialForward = transform.forward;
        // The tilt used during flight is measured from this pitch.
        initialYAngle = transform.eulerAngles.x;
        maxTiltApplied = 0f;
    }

    public void RotateCamera()
    {
        if (aimStick == null)
        {
            return;
        }

        if (golfBall == null)
        {
            return;
        }

        if (golfBall.GetComponent<GolfPhysics>().shotLaunched == true)
        {
            Vector3 worldPoint = golfBall.transform.position;
            worldPoint.y = worldPoint.y + 3f;

            Vector3 viewportPoint = camera.WorldToViewportPoint(worldPoint);

            // The point 3 units above the ball has left the top of the view, so the camera pitches
            // up.
            if (viewportPoint.y > 1.0f)
            {
                // Overshoot is capped at one viewport height, so the tilt never exceeds
                // maxTiltAngle.
                float overViewport = Mathf.Min((viewportPoint.y - 1.0f), 1.0f);
                float tiltAngle = overViewport * maxTiltAngle;

                // Tilt only ever grows during a shot, so the camera does not bob back down.
                if (tiltAngle > maxTiltApplied)
                {
                    maxTiltApplied = tiltAngle;

                    Quaternion tiltedRotation = Quaternion.Euler(initialYAngle - tiltAngle, transform.eulerAngles.y, transform.eulerAngles.z);
                    transform.rotation = Quaternion.Slerp(transform.rotation, tiltedRotation, Time.deltaTime * tiltSpeed);
                }
            }
        }
        else
        {
            // Calculate the direction from the ball to the aim stick
            Vector3 directionToStick = aimStick.transform.position - golfBall.transform.position;

            // Ensure Y is zero so the camera doesn't look up or down, just left or right
            directionToStick.y = 0;

            
            // A ball sitting on the stick gives a zero direction, which LookRotation cannot use,
            // so world forward is taken instead.
            if (directionToStick.sqrMagnitude < 0.0001f)
            {
                directionToStick = Vector3.forward;
            }

            // Create a rotation that looks in the calculated direction
            Quaternion lookRotationAlign = Quaternion.LookRotation(directionToStick, Vector3.up);

            
            // Places the camera behind the ball along the aim line using the pre-shot offset.
            Vector3 desiredPosition = golfBall.transform.position + lookRotationAlign * offsetPreShot;

            transform.position = desiredPosition;

            // Calculate the tilt rotation
            Quaternion tiltRotation = Quaternion.AngleAxis(5.0f, Vector3.right);

            // Calculate the look direction (From NEW Camera Position -> To Aim Stick)
            Vector3 lookDirection = aimStick.transform.position - transform.position;
            lookDirection.y = 0; // Keep looking flat

            // Safety check
            if (lookDirection.sqrMagnitude < 0.0001f)
            {
                lookDirection = Vector3.forward;
            }

            // Apply Rotation: First LookRotation (yaw) then tilt around right axis
            lookRot = Quaternion.LookRotation(lookDirection, Vector3.up);

            transform.rotation = lookRot * tiltRotation;

            // Reset initial values for next shot
            initialForward = transform.forward;
            // Re-baselined each aiming frame so the next shot's tilt starts from the current
            // pitch.
            initialYAngle = transform.eulerAngles.x;
            maxTiltApplied = 0f;
        }
    }

    /// <summary>
    /// isPutting keeps the narrow field of view and the aim direction instead of the ball's
    /// velocity.
    /// </summary>
    public void StartTracking(GameObject newTarget, Vector3 startPoint, bool isPutting = false)
    {
        target = newTarget;
        targetRb = target.GetComponent<Rigidbody>();
        if (targetRb == null)
        {
            Debug.LogError("Target GameObject does not have a Rigidbody!");
        }

        isTracking = true;

        if (isPutting)
        {
            camera.fieldOfView = fieldOfViewPreShot;
        }
        else
        {
            camera.fieldOfView = fieldOfViewTracking;
        }

        // With no Rigidbody on the target this throws after the error above is logged.
        Vector3 targetVelocity = targetRb.linearVelocity;

        Vector3 travelAngle = new Vector3(targetVelocity.x, 0, targetVelocity.z);

        if (!isPutting)
        {
            // Below 0.5 units per second the horizontal velocity is too small to give a reliable
            // heading, so the last aim rotation is used.
            if (targetRb.linearVelocity.magnitude > 0.5f)
            {
                travelRotation = Quaternion.LookRotation(travelAngle, Vector3.up);
            }
            else
            {
                travelRotation = lookRot;
            }
        }
        else
        {
            travelRotation = lookRot;
        }
    }

    public void PreShotPosition(Vector3 resetPosition)
    {
        isTracking = false;
        camera.fieldOfView = fieldOfViewPreShot;
        transform.rotation = Quaternion.identity;
        transform.position = resetPosition + offsetPreShot;
        target = null;
        targetRb = null;
    }
}

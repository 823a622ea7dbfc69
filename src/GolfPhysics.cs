/*
 * Runs one golf shot on a Rigidbody ball, from launch to rest, and measures it. LaunchShot or
 * PuttShot stores the ShotData, freezes the ball and starts LaunchAfterFrame. One frame later that
 * coroutine unfreezes the ball and hands speed, angles and spin to GolfBallPhysics for the launch
 * force. Each FixedUpdate then updates carry, total, roll, lateral, height and descent angle in
 * ballData, samples them every quarter second, and chooses ground or air forces from isGrounded.
 * Collision callbacks set the surface, landing, water and hole states and can call ShotEnd; Reset
 * must run before the next launch because shotLaunched blocks repeats.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using OpenGolf.Tools;


public class GolfPhysics : MonoBehaviour
{
    [Header("Launch Data")]
    public float ballSpeed = 137.0f;
    public float verticalLaunchAngle = 11.0f;
    public float horizontalLaunchAngle = 0;
    public float spinSpeed = 4800;
    public float spinAxis = 0;

    private float dragCoefficient = 0.25f;     // Air resistance
    private float magnusCoefficient = 0.0003f; // Spin effect
    private float airDensity = 1.225f;         // kg/m³, standard air density
    private float ballRadius = 0.02135f;       // meters          

    [Header("Game State")]
    public bool isGrounded;
    public bool isLanded;
    public bool isInHole;
    public bool isInLake;
    public bool isOnGreen;
    public bool isPutt;
    public bool soundPlayed;
    public bool pullBackApplied;
    /// <summary>
    /// shotLaunched gates FixedUpdate, trail drawing and any second launch; shotEnded stops force
    /// updates while distances and timers keep updating.
    /// </summary>
    public bool shotLaunched = false;
    public bool shotEnded = false;
    /// <summary>
    /// shotTimer advances by the fixed step in each FixedUpdate after launch; timeLanded and
    /// shotEndTime are readings of it, and timeAfterShot is shotTimer minus shotEndTime.
    /// </summary>
    public float shotTimer = 0.0f;
    public float timeLanded = 0.0f;
    public float shotEndTime = 0.0f;
    public float timeAfterShot = 0.0f;
    public Vector3 waterPosition;

    private Rigidbody rb;
    private GolfBallPhysics ballPhysics;
    private GameObject trailParent;
    private LineRenderer trail;
    private SphereCollider collider;
    private Collider groundCollider;
    // this collider is the one we actually land on and move with (this is necessary for the fake course we have that has holes)
    public Collider activeCollider;

    /// <summary>
    /// Holds the CourseSurface constant matched by name in the latest collision callback;
    /// ApplyGroundPhysics receives it.
    /// </summary>
    public string currentSurface = CourseSurface.Unknown;

    /// <summary>
    /// Trail points are appended once per rendered frame while a shot is running; the three sample
    /// lists grow once per sampleInterval, so a 6 second shot yields about 24 entries in each.
    /// </summary>
    public List<Vector3> trailPositions = new List<Vector3>();
    public List<float> heightSamples = new List<float>();
    public List<float> lateralSamples = new List<float>();
    public List<float> distanceSamples = new List<float>();

    private GameObject mapTrailParent;
    public LineRenderer mapTrail;

    private float sampleInterval = 0.25f;
    private float timeSinceLastSample = 0f;
    /// <summary>
    /// Converts the shot's miles per hour to meters per second: a ShotData ballSpeed of 137 becomes
    /// 137 × 0.44704 ≈ 61.2 m/s.
    /// </summary>
    private float milesPerHourToMetersPerSecond = 0.44704f;
    private float spinDamping = 0.7f;
    private float grassDeceleration = 8f;
    private float stopThreshold = 0.25f;
    /// <summary>
    /// Compared with the angular speed in radians per second: below 2, and more than 2 seconds
    /// after landing, FixedUpdate ends the shot.
    /// </summary>
    private float endShotThreshold = 2f;

    public float peakHeight = 0f;
    /// <summary>
    /// verticalDirection is 1 while the ball rises and -1 otherwise, including steps with no change
    /// in height; lastYValue holds the previous fixed step's y for that comparison.
    /// </summary>
    public int verticalDirection = 0;
    public float lastYValue = 0;
    /// <summary>
    /// Steepest angle, in degrees, between the velocity and the ground plane while falling before
    /// landing; LaunchShot sets it back to zero.
    /// </summary>
    public float descentAngle = 0f;

    public ShotData shotData;

    public BallData ballData = new BallData();

    private bool firstFrameLogged = false;
    /// <summary>
    /// Limits ApplyBouncePhysics to the first qualifying collision of a shot; only Reset clears it.
    /// </summary>
    private bool bounceApplied = false;

    /// <summary>
    /// Colliders within 1 m that DisableNearbyColliders set to be ignored, kept so
    /// EnableNearbyColliders can undo exactly those pairs.
    /// </summary>
    private Collider[] hitColliders;

    // for logging the current angular velocity
    [field: SerializeField] public float currentAngularVelocity { get; private set; }
    [field: SerializeField] public float currentLinearVelocity { get; private set; }
    /// <summary>
    /// positionStarted is the origin for carry, total, height and lateral; positionAimed sets the
    /// target line for lateral; positionLanded and positionEnded fix carry, roll and total once
    /// they are reached.
    /// </summary>
    [field: SerializeField] public Vector3 positionStarted { get; private set; }
    [field: SerializeField] public Vector3 positionAimed { get; private set; }
    [field: SerializeField] public Vector3 positionLanded { get; private set; }
    [field: SerializeField] public Vector3 positionEnded { get; private set; }

    void Awake()
    {
        collider = gameObject.GetComponent<SphereCollider>();
        if (collider == null)
        {
            collider = gameObject.AddComponent<SphereCollider>();
        }

        // A missing material is only logged; the collider then gets a null material, which gives
        // it Unity's default friction and bounce.
        PhysicsMaterial physMaterial = Resources.Load<PhysicsMaterial>("PhysicsMaterials/GolfBall");
        if (physMaterial == null)
        {
            Debug.LogError("Unable to load material!");
        }

        collider.material = physMaterial;

        // simulate balls with gravity
        rb = gameObject.GetComponent<Rigidbody>();
        if (rb == null)
        {
            rb = gameObject.AddComponent<Rigidbody>();
        }

        // this is a very critical line!!!!
        // set the allow thickness for contacts
        // this allows colliders that are closer together
        // the ball travels very fast and since its on a plate it needs very
        // small gaps between terrain to have greater continuity
        // default is 0.01 which is 1 cm, turn it down to 0.001 which is 1 mm
        Physics.defaultContactOffset = 0.001f;

        ballPhysics = gameObject.GetComponent<GolfBallPhysics>();
        if (ballPhysics == null)
        {
            ballPhysics = gameObject.AddComponent<GolfBallPhysics>();
        }

        // A fresh child GameObject has no LineRenderer yet, so the AddComponent branch is the one
        // that runs.
        trailParent = new GameObject("ballTrail");
        trailParent.transform.SetParent(gameObject.transform, false);
        trail = trailParent.GetComponent<LineRenderer>();
        if (trail == null)
        {
            trail = trailParent.AddComponent<LineRenderer>();
        }
        trailParent.layer = LayerMask.NameToLayer("GameOnly");
        trail.startWidth = 0.05f;
        trail.endWidth = 0.05f;
        trail.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

        trail.sortingLayerName = "BallTrail";

        Material material = Resources.Load<Material>("Materials/BallTrailShader");
        if (material == null)
        {
            Debug.LogError("Unable to load material!");
        }

        trail.material = material;

        // The colour moves from TrailStart to TrailEnd over the first tenth of the line; alpha
        // rises from 0.2 to 0.9 over the first 7% and falls back to 0.2 over the last 5%, fading
        // both ends.
        Gradient gradient = new Gradient();
        gradient.SetKeys(
            new GradientColorKey[]
            {
                new GradientColorKey(OGSColors.TrailStart, 0.0f),
                new GradientColorKey(OGSColors.TrailEnd, 0.1f),
                new GradientColorKey(OGSColors.TrailEnd, 1.0f),
            },
            new GradientAlphaKey[]
            {
                new GradientAlphaKey(0.2f, 0.0f),
                new GradientAlphaKey(0.9f, 0.07f),
                new GradientAlphaKey(0.9f, 0.95f),
                new GradientAlphaKey(0.2f, 1.0f),
            }
        );
        trail.colorGradient = gradient;
        // The trail stays hidden until a launch calls ShowTrail.
        trail.enabled = false;
    }

    // collision detection for hitting objects
    void Start()
    {
        // Requires a MeshFilter on the ball. The radius ends up as half the mesh's x extent in
        // local units, because the scale multiplied in is divided back out: a mesh 0.0427 wide at
        // scale 10 gives localWidth 0.2135 and radius 0.02135.
        Mesh mesh = gameObject.GetComponent<MeshFilter>().sharedMesh;
        float localWidth = mesh.bounds.size.x * transform.localScale.x / 2;
        collider.radius = localWidth / transform.localScale.x;
        collider.center = Vector3.zero;
    }

    public void UpdatePhysics()
    {
        ballPhysics.UpdatePhysics();
    }

    public void HideTrail()
    {
        trail.enabled = false;
    }

    public void ShowTrail()
    {
        trail.enabled = true;
    }

    public void KillTrail()
    {
    }

    // used for target reticle mostly
    public void UpdatePositionAndRotation(Vector3 targetPosition, Quaternion targetRotation)
    {
        transform.position = targetPosition;
        transform.rotation = targetRotation;
    }

    public void UpdatePosition(Vector3 targetPosition)
    {
        transform.position = targetPosition;
    }

    /// <summary>
    /// Returns the ball to a frozen, visible, unlaunched state so the next LaunchShot or PuttShot
    /// is accepted. The lists are replaced rather than cleared, so anything still holding the old
    /// lists keeps the previous shot's data.
    /// </summary>
    public void Reset()
    {
        isInHole = false;
        isLanded = false;
        isGrounded = false;
        isInLake = false;
        isOnGreen = false;
        shotEnded = false;
        bounceApplied = false;
        shotLaunched = false;
        pullBackApplied = false;
        shotTimer = 0.0f;
        timeLanded = 0.0f;
        shotEndTime = 0.0f;
        timeAfterShot = 0.0f;
        currentSurface = CourseSurface.Unknown;
        ballData = new BallData();
        trailPositions = new List<Vector3>();
        heightSamples = new List<float>();
        lateralSamples = new List<float>();
        distanceSamples = new List<float>();
        rb.linearVelocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;
        ShowBall();
        FreezeBall(true);
    }

    /// <summary>
    /// Returns early when the LineRenderer is missing or destroyed; otherwise it hides the line and
    /// redraws it with zero points.
    /// </summary>
    public void ResetTrail()
    {
        if (!trail)
        {
            return;
        }

        HideTrail();
        trailPositions.Clear();
        DrawTrail();
    }

    void StartTrail()
    {
        trailPositions.Clear();
    }

    public void StopTrail()
    {
        Debug.Log("STOP TRAIL");
    }

    /// <summary>
    /// Raises the ball by offset meters; the default of 0.01 lifts it 1 cm.
    /// </summary>
    void PositionBallAboveGround(float offset = 0.01f)
    {
        float new_y = transform.position.y + offset;
        transform.position = new Vector3(transform.position.x, new_y, transform.position.z);
        Debug.Log($"Ball positioned at y={new_y} (offset={offset})");
    }

    void EnableNearbyColliders()
    {
        if (hitColliders == null)
        {
            return;
        }

        foreach (var collider in hitColliders)
        {
            if (collider != this.collider)
            {
                Debug.Log($"EnableNearbyColliders on GameObject: {collider.gameObject.name}");
                Physics.IgnoreCollision(this.collider, collider, false);
            }
        }
        // Cleared so that a second call does nothing until DisableNearbyColliders runs again.
        hitColliders = null;
    }

    void DisableNearbyColliders()
    {
        // The sphere around the ball's center also contains the ball's own collider, which is why
        // the loop skips it.
        hitColliders = Physics.OverlapSphere(transform.position, 1);
        foreach (var collider in hitColliders)
        {
            if (collider != this.collider)
            {
                Debug.Log($"DisableNearbyColliders: {collider.name} on GameObject: {collider.gameObject.name}");
                Physics.IgnoreCollision(this.collider, collider, true);
            }
        }
    }

    void ToggleAllColliders(bool isIgnored)
    {
        // Covers only the active colliders that exist at call time; colliders created later are
        // not affected.
        Collider[] allColliders = GameObject.FindObjectsOfType<Collider>();
        foreach (Collider col in allColliders)
        {
            if (col != this.collider)  // prevent ignoring the sphere itself
            {
                Physics.IgnoreCollision(this.collider, col, isIgnored);
            }
        }
    }

    /// <summary>
    /// Frozen means kinematic with gravity off, so the ball ignores forces and stays where it is
    /// placed; unfreezing restores gravity.
    /// </summary>
    void FreezeBall(bool isFrozen)
    {
        rb.isKinematic = isFrozen;
        rb.useGravity = !isFrozen;
    }

    /// <summary>
    /// Zeroes the vertical angle and spin on the passed ShotData itself, so the caller's object
    /// changes. The ball counts as landed and grounded from the start, so ground physics run from
    /// the first fixed step, and the shot can end once the ball is slow and 2 seconds have passed.
    /// </summary>
    public void PuttShot(ShotData shot)
    {
        if (shotLaunched == true) { return; }
        shot.verticalLaunchAngle = 0.0f;
        shot.spinAxis = 0.0f;
        shot.spinSpeed = 0.0f;
        FreezeBall(true);
        positionStarted = transform.position;
        // A putt rolls from where it starts, so its roll is measured from there.
        positionLanded = transform.position;
        shotData = shot;
        isPutt = true;
        isLanded = true;
        isGrounded = true;
        shotLaunched = true;
        shotTimer = 0f;
        StartTrail();
        ShowTrail();
        // allow the rigidbody to wake up after being frozen
        StartCoroutine(LaunchAfterFrame());
    }

    /// <summary>
    /// Returns at once if a shot is already running. The coroutine started here resumes only on a
    /// later frame, so the 0.5 m lift below is already in place when LaunchAfterFrame unfreezes the
    /// ball and applies the launch force.
    /// </summary>
    public void LaunchShot(ShotData shot, GameObject aimPoint, Collider currentGroundCollider)
    {
        if (shotLaunched == true) { return; }
        shotData = shot;
        groundCollider = currentGroundCollider;
        positionStarted = transform.position;
        positionAimed = aimPoint.transform.position;
        descentAngle = 0f;
        shotTimer = 0f;
        isPutt = false;
        FreezeBall(true);
        StartCoroutine(LaunchAfterFrame());
        // allow time for ball to be raised above the ground collider
        Vector3 new_position = transform.position;
        new_position.y += 0.5f;
        transform.position = new_position;
        StartTrail();
        ShowTrail();
        isLanded = false;
        isGrounded = false;
        shotLaunched = true;
    }

    IEnumerator LaunchAfterFrame()
    {
        // wait one frame to allow Rigidbody to "wake up"
        yield return null;

        // Unfreezing comes before the impulse because a kinematic body does not respond to forces.
        FreezeBall(false);
        float ball_speed_mps = shotData.ballSpeed * milesPerHourToMetersPerSecond;
        if (isPutt)
        {
            ballPhysics.ApplyInitialPuttForce(ball_speed_mps, shotData.horizontalLaunchAngle);
        }
        else
        {
            // Clamps the vertical angle for full shots to between 2 and 45 degrees: 60 becomes 45
            // and 0 becomes 2. Putts skip the clamp and pass only speed and horizontal angle.
            float launchAngle = Mathf.Min(Mathf.Max(shotData.verticalLaunchAngle, 2), 45);

            ballPhysics.ApplyInitialShotForce(ball_speed_mps, launchAngle, shotData.horizontalLaunchAngle, shotData.spinSpeed, shotData.spinAxis);
        }
    }

    /// <summary>
    /// Checks once per frame until the ball is at least 3 cm from positionStarted, then restores
    /// the collisions that DisableNearbyColliders turned off.
    /// </summary>
    IEnumerator ReenableCollisionWhenAirborne()
    {
        float diff = UnityEngine.Vector3.Distance(positionStarted, transform.position);
        // while ball gets off the ground
        while (diff < 0.03f)
        {
            diff = UnityEngine.Vector3.Distance(positionStarted, transform.position);
            yield return null;
        }
        Debug.Log($"reenable colliders: {diff}");

        EnableNearbyColliders();
    }

    /// <summary>
    /// Records when and where the ball stopped; after this, FixedUpdate holds total and roll at
    /// positionEnded and skips all forces.
    /// </summary>
    void ShotEnd()
    {
        Debug.Log("[BALL] SHOT END!");
        shotEndTime = this.shotTimer;
        positionEnded = transform.position;
        this.shotEnded = true;
        Debug.Log($"[ShotDebug][ShotEnded] angularVelocity: {rb.angularVelocity}, rb.linearVelocity: {rb.linearVelocity}");
    }
    public void AfterShot()
    {
        Debug.Log("[BALL] Shot has completed");
    }

    /// <summary>
    /// Appends the ball's position once per rendered frame and redraws the whole line, so the point
    /// count grows with frame rate and shot length.
    /// </summary>
    void Update()
    {
        // NOTE: this runs before FixedUpdate()
        if (shotLaunched && shotEnded == false)
        {
            trailPositions.Add(transform.position);
            DrawTrail();
        }
    }

    void FixedUpdate()
    {
        // FixedUpdate runs after Update()
        if (!shotLaunched)
        {
            return;
        }

        DistanceFromStart();
        // Inside FixedUpdate, Time.deltaTime returns the fixed timestep, so shotTimer counts
        // simulated time.
        shotTimer += Time.deltaTime;

        // For full shots, carry stops growing at the landing point; for putts it keeps following
        // the ball. Total tracks the ball until the shot ends and then stays at positionEnded.
        ballData.carry = Vector3.Distance(positionStarted, (!isPutt && isLanded) ? positionLanded : transform.position);
        ballData.total = Vector3.Distance(positionStarted, shotEnded ? positionEnded : transform.position);
        if (isLanded)
        {
            // For putts positionLanded is the start point, so roll equals total.
            ballData.roll = Vector3.Distance(positionLanded, shotEnded ? positionEnded : transform.position);
        }
        ballData.lateral = CalculateLateralDistance(positionStarted, positionAimed, transform.position);

        // Height is measured from the start position; ballData.height keeps the largest rise seen
        // so far.
        float height = transform.position.y - positionStarted.y;
        if (height > ballData.height)
        {
            ballData.height = height;
        }

        timeSinceLastSample += Time.deltaTime;

        // The timer is reset to zero rather than reduced by the interval, so each sample lands on
        // the first fixed step at or past 0.25 s.
        if (timeSinceLastSample >= sampleInterval)
        {
            heightSamples.Add(height);
            lateralSamples.Add(ballData.lateral);
            distanceSamples.Add(ballData.total);
            timeSinceLastSample = 0f;
        }

        // After the shot ends, measurement continues, but the code below, which changes the ball's
        // motion, is skipped.
        if (shotEnded)
        {
            timeAfterShot = shotTimer - shotEndTime;
        }

        if (shotEnded)
        {
            return;
        }

        // check descent angle
        float current_y = transform.position.y;

        // check if our y height is decreasing
        verticalDirection = current_y > lastYValue ? 1 : -1;
        lastYValue = current_y;

        Vector3 velocity = rb.linearVelocity;
        Vector3 horizontalVelocity = new Vector3(velocity.x, 0f, velocity.z);
        // Counts only after 0.5 s, while falling and before landing. For example, velocity (10,
        // -10, 0) has horizontal part (10, 0, 0), which gives 45 degrees.
        if (shotTimer > 0.5f && verticalDirection < 0 && !isLanded)
        {
            float descent = Vector3.Angle(velocity, horizontalVelocity);
            this.descentAngle = Math.Max(descent, this.descentAngle);
        }

        // determine if ball is at a stop or to end the shot
        if (isLanded)
        {
            // The stop test uses spin rather than linear speed.
            bool isSlow = rb.angularVelocity.magnitude < endShotThreshold;
            float timeAfterLanding = shotTimer - timeLanded;
            if (!shotEnded && isSlow && timeAfterLanding > 2f)
            {
                FreezeBall(true);
                ShotEnd();
            }
        }

        // apply ground or air physics forces
        if (isGrounded)
        {
            // Ground forces depend on the surface name; air forces are told whether the ball has
            // already landed.
            ballPhysics.ApplyGroundPhysics(currentSurface);
        }
        else
        {
            ballPhysics.ApplyAirPhysics(isLanded);
        }

        // Exposed for inspection only; nothing in this class reads these values back.
        currentAngularVelocity = rb.angularVelocity.magnitude;
        currentLinearVelocity = rb.linearVelocity.magnitude;
    }

    /// <summary>
    /// During a shot, each entry into a trigger plays the AudioSource on that trigger's object, if
    /// it has one.
    /// </summary>
    void OnTriggerEnter(Collider collider)
    {
        if (shotLaunched)
        {
            AudioSource audioSource = collider.gameObject.GetComponent<AudioSource>();
            if (audioSource != null)
            {
                audioSource.Play();
            }
        }
    }

    float DistanceFromStart()
    {
        return Vector3.Distance(positionStarted, transform.position);
    }

    /// <summary>
    /// Returns the first CourseSurface constant, in the order reflection lists them, that is a
    /// prefix of the lowercased name of the hit object or its parent. Because matching is by
    /// prefix, an earlier constant that is a prefix of a later one wins.
    /// </summary>
    string MatchCourseSurface(Collision collision)
    {
        // iterate all consts of CourseSurface and find what we matched
        var fields = typeof(CourseSurface).GetFields();
        foreach (var field in fields)
        {
            var surface = (string)field.GetValue("");

            if (surface == "")
            {
                return CourseSurface.Unknown;
            }
            if (collision.gameObject.name.ToLower().StartsWith(surface) ||
                (collision.gameObject.transform.parent != null &&
                collision.gameObject.transform.parent.gameObject.name.ToLower().StartsWith(surface)
                )
            )
            {
                return surface;
            }
        }
        Debug.Log($"Unable to match surface: {collision.gameObject.name}");
        return CourseSurface.Unknown;
    }

    /// <summary>
    /// Waits until the ball has moved 3 cm from dropStarted, then marks it in the hole and ends the
    /// shot unless it has already ended.
    /// </summary>
    IEnumerator DropBallIntoHole(Vector3 dropStarted)
    {
        float diff = UnityEngine.Vector3.Distance(dropStarted, transform.position);
        // while ball gets off the ground
        while (diff < 0.03f)
        {
            Debug.Log($"dropping... {diff}");
            diff = UnityEngine.Vector3.Distance(dropStarted, transform.position);
            yield return null;
        }
        this.isInHole = true;
        if (!this.shotEnded)
        {
            FreezeBall(true);
            this.ShotEnd();
        }
    }

    private void HideBall()
    {
        this.gameObject.GetComponent<MeshRenderer>().enabled = false;
    }

    private void ShowBall()
    {
        this.gameObject.GetComponent<MeshRenderer>().enabled = true;
    }

    /// <summary>
    /// Every new contact rematches the surface. Water surfaces end the shot and hide the ball where
    /// it hit. On the hole, a ball faster than 0.5 m/s gets an impulse of 0.01 to 0.05 along its
    /// velocity reflected off the first contact normal, so it may skip over; a slower ball drops in
    /// and ends the shot.
    /// </summary>
    void OnCollisionEnter(Collision collision)
    {
        currentSurface = MatchCourseSurface(collision);
        Debug.Log($"OnCollisionEnter surface: {currentSurface}, isGrounded={isGrounded}, isOnGreen={isOnGreen}");
        isOnGreen = currentSurface == CourseSurface.Green || currentSurface == CourseSurface.Hole || currentSurface == CourseSurface.FlagStick;
        if (currentSurface == CourseSurface.Lake || currentSurface == CourseSurface.Water || currentSurface == CourseSurface.River)
        {
            isInLake = true;
            activeCollider = collision.collider;
            FreezeBall(true);
            ShotEnd();

            HideBall();
        }
        else if (currentSurface == CourseSurface.Hole)
        {
            // if it's fast enough we want the ball to hit the sides of the hole
            if (rb.linearVelocity.magnitude > 0.5f)
            {
                Vector3 reflection = Vector3.Reflect(rb.linearVelocity, collision.contacts[0].normal);

                // random factor to dip in or not, like real life
                float random_hop = UnityEngine.Random.Range(0.01f, 0.05f);

                // Apply a small force along the reflection
                rb.AddForce(reflection.normalized * random_hop, ForceMode.Impulse);
            }
            else
            {
                isInHole = true;
                FreezeBall(true);
                ShotEnd();
                HideBall();
            }
        }

        // The single bounce adjustment per shot applies only from 10 m out, so contacts near the
        // start, and putts shorter than 10 m, never trigger it.
        float distFromStart = DistanceFromStart();
        if (!shotLaunched || distFromStart < 10f)
        {
            return;
        }

        if (!bounceApplied)
        {
            bounceApplied = true;
            ballPhysics.ApplyBouncePhysics(collision, currentSurface);
        }
    }

    /// <summary>
    /// Contact held more than 2 m from the start counts as grounded; the first such contact fixes
    /// the landing point and landing time used for carry, roll and the stop test.
    /// </summary>
    void OnCollisionStay(Collision collision)
    {
        float distFromStart = DistanceFromStart();
        currentSurface = MatchCourseSurface(collision);
        if (shotLaunched && distFromStart > 2f)
        {
            isGrounded = true;
            if (!isLanded)
            {
                positionLanded = transform.position;
                timeLanded = shotTimer;
                isLanded = true;
                Debug.Log($"Ball landed: position={transform.position}, rotation={transform.rotation}, forward={transform.forward}");
            }
        }
    }

    void OnCollisionExit(Collision collision)
    {
        var surface = MatchCourseSurface(collision);
        Debug.Log($"OnCollisionExit: {surface}");
    }

    /// <summary>
    /// Reports whether any collider lies within 0.1 m straight below the ball's center.
    /// </summary>
    bool IsOnGround()
    {
        return Physics.Raycast(transform.position, Vector3.down, 0.1f);
    }

    /// <summary>
    /// Draws an editor arrow along the ball's forward axis: a 1.5 m shaft with two 0.3 m barbs
    /// turned ±150 degrees about the arrow's own up axis.
    /// </summary>
    void OnDrawGizmos()
    {
        float arrowLength = 1.5f; // How long the arrowhead lines are

        Gizmos.color = Color.yellow;

        Vector3 start = transform.position;
        Vector3 end = start + transform.forward * arrowLength;

        // Draw the main line
        Gizmos.DrawLine(start, end);

        // Calculate arrowhead lines
        Vector3 right = Quaternion.LookRotation(transform.forward) * Quaternion.Euler(0, 150, 0) * Vector3.forward;
        Vector3 left = Quaternion.LookRotation(transform.forward) * Quaternion.Euler(0, -150, 0) * Vector3.forward;

        // Draw arrowhead lines from the end of the main line
        Gizmos.DrawLine(end, end + right * arrowLength * 0.2f);
        Gizmos.DrawLine(end, end + left * arrowLength * 0.2f);
    }

    /// <summary>
    /// Signed sideways offset from the line through pointA toward pointB. Aiming along +z gives
    /// lateralDir (-1, 0, 0), so an object at (2, 0, 5) relative to pointA returns 2: positive
    /// toward +x. If both points coincide, the direction is zero and the result is 0.
    /// </summary>
    public static float CalculateLateralDistance(Vector3 pointA, Vector3 pointB, Vector3 objectPosition)
    {
        Vector3 direction = (pointB - pointA).normalized;
        Vector3 toObject = objectPosition - pointA;
        Vector3 lateralDir = Vector3.Cross(direction, Vector3.up).normalized;
        return -Vector3.Dot(toObject, lateralDir);
    }

    /// <summary>
    /// Copies the whole point list into the LineRenderer on each call; both Update and ResetTrail
    /// refresh the line this way.
    /// </summary>
    void DrawTrail()
    {
        trail.positionCount = trailPositions.Count;
        trail.SetPositions(trailPositions.ToArray());
    }

}

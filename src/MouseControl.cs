using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Turns a right-button drag into a shot: a pull down on screen, then a push forward. Screen Y
/// grows upward.
/// </summary>
public class MouseControl : MonoBehaviour
{
    // Sensitivity settings
    [Header("Sensitivity Settings")]
    public float speedMultiplier = 0.25f;
    public float vlaMultiplier = 0.3f;
    public float hlaMax = 40f;

    private const float BS_MIN = 0.0f, BS_MAX = 215.0f;
    private const float HLA_MIN = -45.0f, HLA_MAX = 45.0f;
    private const float VLA_MIN = 0.0f, VLA_MAX = 45.0f;
    private const float SPIN_MIN = 1000.0f, SPIN_MAX = 12000.0f;
    private const float AXIS_MIN = -45.0f, AXIS_MAX = 45.0f;

    // Control state
    private bool isDragging = false;
    private Vector2 startPos;
    private Vector2 apexPos;
    private Vector2 endPos;
    private float maxBackswingY;
    private float minBackswingY;
    System.Action<ShotData> enqueueShotCallback;

    public void Init(System.Action<ShotData> _enqueueShotCallback)
    {
        enqueueShotCallback = _enqueueShotCallback;
    }

    void Update()
    {
        Mouse mouse = Mouse.current;
        if (mouse == null) return;

        if (mouse.rightButton.wasPressedThisFrame)
        {
            // A press and a release in the same frame still make a shot. The zero vectors give
            // speed 0, angles 0, axis 0 and spin 1000.
            isDragging = true;
            startPos = mouse.position.ReadValue();
            apexPos = startPos;
            maxBackswingY = startPos.y;
            minBackswingY = startPos.y;
        }

        if (isDragging)
        {
            Vector2 currentPos = mouse.position.ReadValue();

            // apexPos follows the lowest screen Y reached, which marks the bottom of the pull.
            if (currentPos.y < minBackswingY)
            {
                apexPos = currentPos;
                minBackswingY = currentPos.y;
            }
            if (currentPos.y > maxBackswingY)
                maxBackswingY = currentPos.y;
        }

        if (isDragging && mouse.rightButton.wasReleasedThisFrame)
        {
            endPos = mouse.position.ReadValue();

            isDragging = false;

            CalculateShot();
        }
    }

    void CalculateShot()
    {
        ShotData returnVal = new ShotData();

        // backswingVector points from the starting point to the highest point during
        // a reverse motion (up).
        Vector2 backswingVector = apexPos - startPos;
        // swingVector points from the highest point during a reverse motion to the
        // point where the mouse is released (fwd) representing the "swing".
        Vector2 swingVector = endPos - apexPos;

        // Example: 400 px of swing gives speed 100. The 215 cap is reached at 860 px.
        returnVal.ballSpeed = swingVector.magnitude * speedMultiplier;
        returnVal.ballSpeed = Mathf.Clamp(returnVal.ballSpeed, BS_MIN, BS_MAX);

        // HLA = Horizontal launch angle
        float swingAngle = Mathf.Atan2(swingVector.x, swingVector.y);
        // Straight up is 0 degrees and a lean right is positive: (100, 100) gives 45. VLA uses
        // upward pixels only: 540 px on a 1080 px screen gives 540/1080*90*0.3 = 13.5.
        returnVal.horizontalLaunchAngle = Mathf.Clamp(swingAngle * Mathf.Rad2Deg, HLA_MIN, HLA_MAX);

        // VLA = Vertical launch angle
        returnVal.verticalLaunchAngle = Mathf.Clamp(swingVector.y / Screen.height * 90f * vlaMultiplier, VLA_MIN, VLA_MAX);

        // CA = Comparing down/up angle "cross" product to determine the curvature that was created when swinging
        // Converted into a [-45:45] range for OGS.

        // Normalize the vectors for finding out a general curve
        Vector2 backVectorNormalized = backswingVector.normalized;
        Vector2 swingVectorNormalized = swingVector.normalized;
        // This is the backswing rotated 90 degrees counter-clockwise, so the dot product below is
        // the swing's signed sideways travel in pixels.
        Vector2 backVectorPerpendicular = new Vector2(-backVectorNormalized.y, backVectorNormalized.x);

        // find out what part of swingVector is "sideways" relative to backVector
        float curvature = Vector2.Dot(swingVector, backVectorPerpendicular);

        // convert the curvature into an OGS spinAxis
        float maxDistance = 200f;
        // 200 px sideways reaches the full axis of 45. Example: 100 px gives 22.5.
        float spinAxis = Mathf.Clamp(curvature / maxDistance, -1f, 1f) * AXIS_MAX;
        Debug.Log($"Shot - downAngle: {backVectorNormalized}, upAngle {swingVectorNormalized}, curvature: {spinAxis}");

        returnVal.spinAxis = Mathf.Clamp(spinAxis, AXIS_MIN, AXIS_MAX);
        // Example: axis 0.05 at speed 50 gives 3750. Axis 22.5 at speed 100 hits the 12000 cap,
        // and a straight swing gets the 1000 floor.
        returnVal.spinSpeed = Mathf.Abs(spinAxis) * returnVal.ballSpeed * 1500f;
        returnVal.spinSpeed = Mathf.Clamp(returnVal.spinSpeed, SPIN_MIN, SPIN_MAX);

        // Init must be called before the first release, or this call throws
        // NullReferenceException.
        enqueueShotCallback(returnVal);
    }
}

/*
 * ApplyInitialShotForce or ApplyInitialPuttForce sets the ball's velocity and spin and makes a
 * fresh BallAerodynamics. From then on, ApplyAirPhysics adds drag and lift as accelerations and
 * decays the spin each step. ApplyBouncePhysics turns the last air velocity into a bounce by
 * surface, and ApplyGroundPhysics slows the roll until it stops. The air step also saves the
 * velocity the bounce starts from, so it has to run on the steps before a landing. The spin ratio,
 * surface speed over ball speed, sets both coefficients.
 */
using UnityEngine;

namespace OpenGolf.Tools
{
    /// <summary>
    /// The forces on the ball for GolfPhysics: launch, drag and Magnus lift in flight, the bounce on
    /// landing and the roll to rest, each by surface. Air density follows GlobalState.elevation
    /// (meters above sea level).
    /// </summary>
    public class GolfBallPhysics : MonoBehaviour
    {
        public BallAerodynamics aerodynamics;
        public float spinAxis;

        private const float ballMass = 0.04593f;   // kg
        private const float ballRadius = 0.02135f; // m
        /// <summary>
        /// ≈ 0.001432 m².
        /// </summary>
        private const float crossSection = Mathf.PI * ballRadius * ballRadius;
        /// <summary>
        /// ≈ 0.1047, so 3000 rpm ≈ 314 rad/s.
        /// </summary>
        private const float rpmToRadPerSec = 2f * Mathf.PI / 60f;

        private Rigidbody rb;
        /// <summary>
        /// Sea-level density until UpdatePhysics runs.
        /// </summary>
        private float airDensity = 1.225f;
        private Vector3 lastAirVelocity;

        void Awake()
        {
            rb = GetComponent<Rigidbody>();
            UpdatePhysics();
        }

        /// <summary>
        /// Takes the air density at GlobalState.elevation (standard atmosphere).
        /// </summary>
        public void UpdatePhysics()
        {
            // At 1000 m the base is 0.97744 and the density 1.225 × 0.97744^4.2559 ≈ 1.112 kg/m³.
            // The 0.1 floor keeps the base positive above about 39 900 m, and negative elevations
            // give denser air.
            airDensity = 1.225f * Mathf.Pow(Mathf.Max(1f - 2.25577e-5f * GlobalState.elevation, 0.1f), 4.2559f);
        }

        public void ApplyInitialShotForce(float speedMps, float vla, float hla, float spinRpm, float spinAxisDegrees)
        {
            UpdatePhysics();
            // Negative vla pitches the launch up, because a positive x rotation tips forward
            // downward; hla turns it sideways. Both are relative to the ball's own rotation.
            Vector3 direction = transform.rotation * Quaternion.Euler(-vla, hla, 0) * Vector3.forward;
            // At 60 m/s and 3000 rpm: 314.16 × 0.02135 / 60 ≈ 0.112, so lift ≈ 0.46 × 0.112^0.4 ≈
            // 0.19 and drag ≈ 0.25 + 0.2 × 0.112 ≈ 0.27. The 0.1 m/s floor avoids dividing by
            // zero.
            float spinRatio = spinRpm * rpmToRadPerSec * ballRadius / Mathf.Max(speedMps, 0.1f);
            aerodynamics = new BallAerodynamics(speedMps, spinRpm, vla, LiftCoefficient(spinRatio), DragCoefficient(spinRatio), 0.04f);
            spinAxis = spinAxisDegrees;
            rb.linearVelocity = direction * speedMps;
            lastAirVelocity = rb.linearVelocity;
            Vector3 backspinAxis = Vector3.Cross(Vector3.up, direction).normalized;
            // Backspin turns about the horizontal axis across the flight; the spin axis tilts it
            // about the flight direction.
            rb.angularVelocity = Quaternion.AngleAxis(spinAxisDegrees, direction) * backspinAxis * (spinRpm * rpmToRadPerSec);
        }

        public void ApplyInitialPuttForce(float speedMps, float hla)
        {
            Vector3 direction = transform.rotation * Quaternion.Euler(0, hla, 0) * Vector3.forward;
            // A putt stays flat: any vertical part of the facing is dropped before normalizing.
            direction.y = 0f;
            aerodynamics = new BallAerodynamics(speedMps, 0f, 0f, 0f, 0f, 0f);
            spinAxis = 0f;
            rb.linearVelocity = direction.normalized * speedMps;
            // Spin for rolling without slipping, ω = v / r.
            rb.angularVelocity = Vector3.Cross(Vector3.up, rb.linearVelocity) / ballRadius;
        }

        public void ApplyAirPhysics(bool isLanded)
        {
            Vector3 velocity = rb.linearVelocity;
            float speed = velocity.magnitude;
            // Saved before the early return, so the bounce always sees the latest air step's
            // velocity, even when aerodynamics is unset.
            lastAirVelocity = velocity;
            if (aerodynamics == null || speed < 0.01f)
            {
                return;
            }

            float spin = aerodynamics.spinRate * rpmToRadPerSec;
            float spinRatio = spin * ballRadius / speed;
            aerodynamics.dragCoeff = DragCoefficient(spinRatio);
            // Once landed, lift is off but drag still acts.
            aerodynamics.magnusCoeff = isLanded ? 0f : LiftCoefficient(spinRatio);
            // Dynamic pressure as an acceleration: at 60 m/s at sea level, 0.5 × 1.225 × 0.001432
            // × 3600 / 0.04593 ≈ 68.7 m/s². A drag coefficient of 0.27 then slows the ball by
            // about 18.7 m/s².
            float pressure = 0.5f * airDensity * crossSection * speed * speed / ballMass;

            Vector3 drag = -velocity.normalized * (pressure * aerodynamics.dragCoeff);
            // Backspin lifts at right angles to the flight; the spin axis tilts that lift to the side
            // (positive to the right), so the ball curves.
            Vector3 right = Vector3.Cross(Vector3.up, velocity).normalized;
            Vector3 liftUp = Vector3.Cross(velocity.normalized, right);
            float tilt = spinAxis * Mathf.Deg2Rad;
            Vector3 lift = (liftUp * Mathf.Cos(tilt) + right * Mathf.Sin(tilt)) * (pressure * aerodynamics.magnusCoeff);
            rb.AddForce(drag + lift, ForceMode.Acceleration);

            // Spin decays exponentially at spinDecayRate per second of step time.
            aerodynamics.spinRate *= Mathf.Exp(-aerodynamics.spinDecayRate * Time.deltaTime);
        }

        public void ApplyBouncePhysics(Collision collision, string surface)
        {
            Vector3 normal = collision.contacts.Length > 0 ? collision.contacts[0].normal : Vector3.up;
            Vector3 incoming = lastAirVelocity;
            // Splits the pre-impact velocity into the part into the surface and the part along it.
            // The first is reversed and scaled by restitution, the second scaled by keep.
            float intoSurface = Vector3.Dot(incoming, normal);
            Vector3 along = incoming - normal * intoSurface;
            SurfaceBounce(surface, out float restitution, out float keep);
            // Backspin checks the ball: at 8000 rpm it keeps a third of what it otherwise would.
            float spin = aerodynamics != null ? aerodynamics.spinRate : 0f;
            // At 4000 rpm on a default surface, keep becomes 0.6 × (1 − 0.67 × 0.5) ≈ 0.40.
            keep *= 1f - 0.67f * Mathf.Clamp01(spin / 8000f);
            // A ball coming straight down at 10 m/s onto a green leaves upward at 3 m/s.
            rb.linearVelocity = along * keep - normal * (intoSurface * restitution);
            if (aerodynamics != null)
            {
                // Each bounce leaves 30 % of the spin, so later bounces are checked less.
                aerodynamics.spinRate *= 0.3f;
            }
            rb.angularVelocity = Vector3.Cross(normal, along * keep) / ballRadius;
        }

        public void ApplyGroundPhysics(string surface)
        {
            Vector3 velocity = rb.linearVelocity;
            Vector3 rolling = new Vector3(velocity.x, 0f, velocity.z);
            float slowBy = SurfaceRollingDeceleration(surface) * Time.deltaTime;
            // Stops the ball once one step's slowing would take the whole roll. Only a downward
            // vertical speed is kept, so the ball can settle but not rise. On a green with 0.02 s
            // steps, that slowing is 0.012 m/s per step; a 1 m/s roll stops after about 1.7 s and
            // 0.83 m.
            if (rolling.magnitude <= slowBy)
            {
                rb.linearVelocity = new Vector3(0f, Mathf.Min(velocity.y, 0f), 0f);
                rb.angularVelocity = Vector3.zero;
                return;
            }

            rolling = rolling - rolling.normalized * slowBy;
            rb.linearVelocity = new Vector3(rolling.x, velocity.y, rolling.z);
            rb.angularVelocity = Vector3.Cross(Vector3.up, rolling) / ballRadius;
        }

        private static float LiftCoefficient(float spinRatio)
        {
            return 0.46f * Mathf.Pow(Mathf.Max(spinRatio, 0f), 0.4f);
        }

        private static float DragCoefficient(float spinRatio)
        {
            return 0.25f + 0.2f * spinRatio;
        }

        private static void SurfaceBounce(string surface, out float restitution, out float keep)
        {
            // These defaults apply to every surface not named below, such as fairway and tee.
            restitution = 0.35f;
            keep = 0.6f;
            if (surface == CourseSurface.Green || surface == CourseSurface.Fringe) { restitution = 0.3f; keep = 0.5f; }
            else if (surface == CourseSurface.Rough || surface == CourseSurface.FirstCut) { restitution = 0.2f; keep = 0.4f; }
            else if (surface == CourseSurface.Sand) { restitution = 0.05f; keep = 0.2f; }
            else if (surface == CourseSurface.Concrete) { restitution = 0.6f; keep = 0.85f; }
        }

        /// <summary>
        /// m/s² of rolling resistance: a green is fastest, sand slowest.
        /// </summary>
        private static float SurfaceRollingDeceleration(string surface)
        {
            if (surface == CourseSurface.Green || surface == CourseSurface.Hole) return 0.6f;
            if (surface == CourseSurface.Fringe || surface == CourseSurface.Tee) return 1.2f;
            if (surface == CourseSurface.Fairway || surface == CourseSurface.Concrete) return 1.5f;
            if (surface == CourseSurface.FirstCut) return 2.5f;
            if (surface == CourseSurface.Sand) return 8f;
            // Any other surface, including an unknown name, gets 4 m/s².
            return 4f;
        }
    }
}

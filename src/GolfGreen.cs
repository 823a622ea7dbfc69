using UnityEngine;

namespace OGSServer
{
    /// <summary>
    /// Sets a green's cup and flagstick at the hole point. Their names give the surfaces the ball
    /// meets there (CourseSurface.Hole and CourseSurface.FlagStick).
    /// </summary>
    public class GolfGreen : MonoBehaviour
    {
        public GameObject cupPrefab;
        public GameObject flagstickPrefab;

        public void CreateHoleAtPosition(Vector3 holePosition)
        {
            GameObject cup = Instantiate(cupPrefab, holePosition, Quaternion.identity);
            cup.name = CourseSurface.Hole;
            GameObject flagstick = Instantiate(flagstickPrefab, holePosition, Quaternion.identity);
            flagstick.name = CourseSurface.FlagStick;
        }
    }
}

// Named by the using lines of ShotTcpServer, RangeTarget and RangeTargetRing; none of this code's types is in it.
namespace LorviBex.OpenGolfSim.Tools
{
}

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

namespace LorviBex.OpenGolfSim.Tools
{
}

/*
 * Static state shared by the game modes: the loaded scene, display units, ready flag, putting and
 * gimme settings, and the player list with its active and previous indices.
 */
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public static class GlobalState
{
    public static Scene gameScene;
    public static string parentWindowTitle;

    /// <summary>
    /// Same lookup as GameMode.GetActivePlayer, over the list that AddPlayer shares here.
    /// </summary>
    public static Player GetActivePlayer()
    {
        if (playerList.Count == 0)
        {
            return null;
        }

        return playerList[activePlayerIndex];
    }

    public static OGSDisplayUnits displayUnits = OGSDisplayUnits.Imperial;

    public static bool gameLoaded = false;

    public static bool readyForShot = false;

    public static float[] gimmeDistances = { 3f, 6f, 24f };
    public static float gimmeDistancePutting = 1f;

    public static float elevation = 0f;
    public static bool puttingEnabled = false;
    public static bool practiceMode = false;

    public static int activePlayerIndex = 0;
    /// <summary>
    /// Stays -1 until AdvanceShot first records the outgoing player.
    /// </summary>
    public static int previousPlayerIndex = -1;
    public static List<Player> playerList = new List<Player>();

    public static OGSCourseData courseData = null;
}

using UnityEngine;
using System;

/// <summary>
/// Message shapes are Serializable so JsonUtility can fill them; field names must match the
/// incoming JSON keys.
/// </summary>
[Serializable]
public class BallData
{
    public float carry;      // Carry distance in yards
    public float height;     // Maximum height in yards
    public float roll;       // Roll distance in yards
    public float total;      // Total distance in yards
    public float lateral;    // Lateral distance from target line in yards
}

[Serializable]
public class SystemStatusEvent
{
    public string type;
    /// <summary>
    /// Values handled are "up", "down" and "initializing".
    /// </summary>
    public string status; // "up", "down", "initializing"
}

[Serializable]
public class ShotResultData
{
    public string type;
    public BallData data;
    public ShotData shot;
    public Club club;
    /// <summary>
    /// Positions are already in Unity world space and need no conversion on arrival.
    /// </summary>
    public Vector3 startPosition;   // xyz coordinates in unity space
    public Vector3 landPosition;   // xyz coordinates in unity space
    public Vector3 endPosition;     // xyz coordinates in unity space
    public Vector3[] ballTrail;     // xyz coordinates in unity space
    /// <summary>
    /// The three sample arrays are read by index together, so they are expected to share one
    /// length.
    /// </summary>
    public float[] heightSamples;       // Sampled flight height (yards)
    public float[] distanceSamples;     // Sampled distance (yards)
    public float[] lateralSamples;      // Sampled lateral deviation (yards)
    public string playerId;
}

[Serializable]
public class SettingsMessage
{
    /// <summary>
    /// Every message has a type string so the receiver can tell which shape to parse it into.
    /// </summary>
    public string type;
}

[Serializable]
public class ShotData
{
    /// <summary>
    /// Ball speed is meters per second, unlike the yard-based distances in BallData.
    /// </summary>
    public float ballSpeed;           // meters/second
    public float verticalLaunchAngle; // degrees
    public float horizontalLaunchAngle;// degrees
    public float spinAxis;            // degrees
    public float spinSpeed;           // revolutions per minute
}

[Serializable]
public class ControlData
{
    public ControlCommand command;
    public ControlDataState state;
}

[Serializable]
public class VideoData
{
    public string path;
    public float playbackSpeed;
}

[Serializable]
public class Club
{
    public string name;
    public string id; // Club type (e.g., "driver", "7iron", "lw")
    /// <summary>
    /// Average carry distance of the club.
    /// </summary>
    public int distance; // average carry distance
}

[Serializable]
public class PlayerData
{
    public string name;
    public string id;
    public Club[] clubs; // Complete set of clubs for the player
}

[Serializable]
public class SetupData
{
    public PlayerData[] players;
    public int shotsPerRound;
    public int roundsPerGame;
    public int gameMode;
    public bool mouseMode;
    public float cameraOffset;
    public string parentWindowTitle; // Title of the parent window for positioning
    /// <summary>
    /// HWND is pointer sized but held as an int here.
    /// </summary>
    public int parentWindowHwnd;     // Native window handle (HWND) of the parent window for positioning
    /// <summary>
    /// Expected as "yards" or "meters".
    /// </summary>
    public string units; // "yards" or "meters" - distance measurement preference
    public bool puttingEnabled; // Putting mode toggle - shows Auto-Putt rings and targets
    public float elevation; // Atmospheric elevation
}

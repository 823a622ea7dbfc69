/*
 * Holds one player's state, including shot counts, scores, per-hole arrays, positions and club
 * set. CourseSurface holds the string keys that name course surface types.
 */
using UnityEngine;

public class Player
{
    public int index;
    public int shotCountTotal;
    public int shotCountRound;
    public string name;
    public string id;
    public int score; //score to par
    public int runningScore; //match play running score
    /// <summary>
    /// Each entry is one hole.
    /// </summary>
    public int[] holesFinished; //0: not finished, 1: tied, 2: won
    public int[] scorecard; //number of shots per hole
    public Vector3 currentPosition;
    public Vector3 lastPosition;
    public int currentClub;
    public string currentSurface;
    /// <summary>
    /// IsPutting treats the last entry as the putter, so the array must be non-empty and ordered
    /// with the putter last.
    /// </summary>
    public Club[] clubs;

    // Convenience getter - putting is always the last club in the array
    public bool IsPutting() => currentClub == clubs.Length - 1;
}

/// <summary>
/// These values are strings rather than an enum, so AutoPuttTarget compares its surface value
/// against Green by string content.
/// </summary>
public static class CourseSurface
{
    public static readonly string Fairway = "fairway";
    public static readonly string FirstCut = "first_cut";
    public static readonly string Rough = "rough";
    public static readonly string Water = "water";
    public static readonly string River = "river";
    public static readonly string Fringe = "fringe";
    public static readonly string Green = "green";
    public static readonly string Tee = "tee";
    public static readonly string Sand = "sand";
    public static readonly string Concrete = "concrete";
    public static readonly string OutOfBounds = "ob";
    public static readonly string Hole = "hole";
    public static readonly string FlagStick = "flagstick";
    public static readonly string Unknown = "unknown";
    public static readonly string Lake = "lake";
}

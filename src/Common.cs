/*
 * Shared enums for control commands, input press states, game modes and display units; each starts
 * at zero so its members count upward from there.
 */
using UnityEngine;

public enum ControlCommand {
    AimLeft           = 0 
    , AimRight
    , DistanceIncrease
    , DistanceDecrease
    , ClubUp
    , ClubDown
    , PlayerUp
    , PlayerDown
    , Drop
    , ReHit
    , Mulligan
    , Scorecard
    , ToggleMap
};

public enum ControlDataState {
    Pressed = 0
    , Down
    , Up 
};

public enum GameModes {
    PracticeRange = 0,
    RangeGame,
    Course,
    MiniGolf
};

public enum OGSDisplayUnits {
    Imperial = 0,
    Metric
};

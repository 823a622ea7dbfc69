/*
 * Holds one shot's launch values (speed, spin rate and launch angle) and its lift, drag and spin
 * decay coefficients, all set together by the constructor.
 */
using UnityEngine;

[System.Serializable]
public class BallAerodynamics
{
    public float ballSpeed;
    public float spinRate;
    public float launchAngle;
    public float magnusCoeff;
    public float dragCoeff;
    public float spinDecayRate;

    public BallAerodynamics(float speed, float spin, float angle, float cl, float cd, float sd)
    {
        ballSpeed = speed;
        spinRate = spin;
        launchAngle = angle;
        magnusCoeff = cl;
        dragCoeff = cd;
        spinDecayRate = sd;
    }
}

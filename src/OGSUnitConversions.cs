/*
 * Multiplying meters by these gives yards or feet, so 100 m becomes about 109.4 yards.
 */
using UnityEngine;

public static class OGSUnitConversions
{
    public static readonly float YardsInMeter = 1.09361f;
    public static readonly float FeetInMeter = 3.28084f;
}

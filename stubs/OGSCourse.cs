// Stand-in for the course-authoring components that course scenes carry (from outside this code):
// a course's holes with their tee, hole and aim positions and par; only the members the game uses.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class OGSCourseDataHole
{
    public string name;
    public Vector3 teeLocalPosition;
    public Vector3 holeLocalPosition;
    public bool hasAimPoint;
    public Vector3 aimLocalPosition;
    public int par;
}

/// The prepared course data that the game reads.
public class OGSCourseData : MonoBehaviour
{
    public List<OGSCourseDataHole> holes = new List<OGSCourseDataHole>();
}

/// The course builder; the game makes its OGSCourseData from these holes when a scene has none.
public class OGSCourse : MonoBehaviour
{
    public List<OGSCourseDataHole> holes = new List<OGSCourseDataHole>();
}

/*
 * Test helpers that reset the shared FrameLoop and GlobalState, then build bare game objects and
 * shot data for a test to drive. Clear goes first so no test sees players, units or gimme
 * distances left by another. Ground and Ball add only colliders, meshes and the GolfPhysics
 * component, and StepUntil advances FrameLoop frame by frame until a condition holds.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds the few objects a test needs, the way a course scene holds them, on an empty scene.
/// </summary>
public static class Scene
{
    /// <summary>
    /// Gives every static field a test may read a known value, with Imperial units and gimmes of 3,
    /// 6 and 24.
    /// </summary>
    public static void Clear()
    {
        FrameLoop.Reset();
        GlobalState.playerList = new List<Player>();
        GlobalState.activePlayerIndex = 0;
        GlobalState.elevation = 0f;
        GlobalState.puttingEnabled = false;
        GlobalState.gimmeDistances = new[] { 3f, 6f, 24f };
        GlobalState.displayUnits = OGSDisplayUnits.Imperial;
        GlobalState.gameScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
    }

    public static GameObject Ground(string name, Vector3 center, Vector3 size)
    {
        GameObject ground = new GameObject(name);
        ground.transform.position = center;
        // The collider box is size wide around center, so a size of (10, 1, 10) spans 5 either
        // side on x and z.
        ground.AddComponent<BoxCollider>().size = size;
        return ground;
    }

    public static GolfPhysics Ball(Vector3 position)
    {
        GameObject ball = new GameObject("GolfBall") { layer = 2 };
        ball.transform.position = position;
        // The two vertices give a mesh whose bounds are 0.0427 across x and zero on y and z.
        ball.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { new Vector3(-0.02135f, 0, 0), new Vector3(0.02135f, 0, 0) } };
        ball.AddComponent<MeshRenderer>();
        return ball.AddComponent<GolfPhysics>();
    }

    public static ShotData Shot(float mph, float vla, float rpm, float axis = 0f, float hla = 0f) =>
        new ShotData { ballSpeed = mph, verticalLaunchAngle = vla, spinSpeed = rpm, spinAxis = axis, horizontalLaunchAngle = hla };

    /// <summary>Steps frames until the condition holds; false when it did not within the limit.</summary>
    public static bool StepUntil(System.Func<bool> condition, int maxFrames = 5000)
    {
        // The condition is checked before each step and once more after the last, so maxFrames
        // 5000 means at most 5000 steps and 5001 checks.
        for (int i = 0; i < maxFrames; i++)
        {
            if (condition()) return true;
            FrameLoop.Step();
        }
        return condition();
    }
}

using System;
using TMPro;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Does the engine's part: builds in code what a course scene would hold, then runs the frame loop
/// in real time until Application.Quit. The arguments (-setup FILE -port N) reach the GameManager
/// through the command line.
/// </summary>
public static class ExampleScene
{
    public static void Main()
    {
        Build(null);
        FrameLoop.Run();
    }

    /// <summary>
    /// Two holes: hole 1 (par 4, 330 m, with an aim point at 200 m) from (0,0,0) up +Z; hole 2 (par 3,
    /// 150 m) from (200,0,0), its line crossing water 60-100 m out. The range uses hole 1's ground,
    /// starting at StartPoint and aiming at AimPoint. Every ground top is at y = 0.
    /// </summary>
    public static GameManager Build(string[] arguments)
    {
        Ground("tee1", 0, 0, 10, 10);
        Ground("fairway1", 0, 160, 60, 310);
        Ground("green1", 0, 330, 30, 30);
        Ground("rough1", 0, 170, 200, 400, -0.01f);
        // Out of bounds, 2 m down, under everything, so that no ball falls out of the world.
        Ground("ob", 100, 100, 2000, 2000, -2f);
        Ground("tee2", 200, 0, 10, 10);
        Ground("fairway2a", 200, 32.5f, 40, 55);
        Ground("water2", 200, 80, 40, 40);
        Ground("fairway2b", 200, 117.5f, 40, 35);
        Ground("green2", 200, 150, 30, 30);
        // Beside the water, not under it.
        Ground("rough2left", 160, 80, 40, 240, -0.01f);
        Ground("rough2right", 240, 80, 40, 240, -0.01f);
        Ground("rough2back", 200, 167.5f, 40, 65, -0.01f);

        Root("StartPoint", new Vector3(0, 0.03f, 0));
        Root("AimPoint", new Vector3(0, 0, 150));
        OGSCourseData course = Root("Course", Vector3.zero).AddComponent<OGSCourseData>();
        course.holes.Add(new OGSCourseDataHole { name = "1", par = 4, teeLocalPosition = Vector3.zero, holeLocalPosition = new Vector3(0, 0, 330), hasAimPoint = true, aimLocalPosition = new Vector3(0, 0, 200) });
        course.holes.Add(new OGSCourseDataHole { name = "2", par = 3, teeLocalPosition = new Vector3(200, 0, 0), holeLocalPosition = new Vector3(200, 0, 150) });

        // Prefabs are kept far below the course.
        GameObject cup = Root("Cup", new Vector3(0, -500, 0));
        BoxCollider cupCollider = cup.AddComponent<BoxCollider>();
        cupCollider.size = new Vector3(0.108f, 0.1f, 0.108f);
        cupCollider.center = new Vector3(0, -0.05f, 0);
        GameObject flagstick = Root("Flagstick", new Vector3(10, -500, 0));
        BoxCollider flagCollider = flagstick.AddComponent<BoxCollider>();
        flagCollider.size = new Vector3(0.02f, 2.3f, 0.02f);
        flagCollider.center = new Vector3(0, 1.15f, 0);

        GameObject ball = Root("GolfBall", new Vector3(0, 0.03f, 0));
        ball.layer = 2;
        ball.AddComponent<SphereCollider>();
        ball.AddComponent<Rigidbody>().mass = 0.04593f;
        ball.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = "Ball", vertices = new[] { new Vector3(-0.02135f, 0, 0), new Vector3(0.02135f, 0, 0) } };
        ball.AddComponent<MeshRenderer>();
        ball.AddComponent<GolfPhysics>();

        GameObject aimStick = Root("AimStick", new Vector3(0, 0, 150));
        GameCamera gameCamera = Root("GameCamera", Vector3.zero).AddComponent<GameCamera>();
        gameCamera.gameObject.AddComponent<Camera>();
        gameCamera.aimStick = aimStick;
        GameObject mapCameraObject = Root("MapCamera", Vector3.zero);
        mapCameraObject.AddComponent<Camera>();
        MapCamera mapCamera = mapCameraObject.AddComponent<MapCamera>();

        GameObject map = Root("MapUI", Vector3.zero);
        MapUI mapUI = map.AddComponent<MapUI>();
        mapUI.startMarker = Marker("StartMarker", map);
        mapUI.aimMarker = Marker("AimMarker", map);
        mapUI.holeMarker = Marker("HoleMarker", map);
        mapUI.aimPoint = aimStick;
        mapUI.mapCamera = mapCameraObject;
        mapUI.holeText = Root("MapHoleText", Vector3.zero).AddComponent<TextMeshProUGUI>();
        mapUI.infoText = Root("MapInfoText", Vector3.zero).AddComponent<TextMeshProUGUI>();
        mapUI.mapLieText = Root("MapLieText", Vector3.zero).AddComponent<TextMeshProUGUI>();

        LoadingSpinner loading = Panel("LoadingScreen").AddComponent<LoadingSpinner>();
        loading.frames = new[] { new Texture2D(64, 64) { name = "spinner0" }, new Texture2D(64, 64) { name = "spinner1" }, new Texture2D(64, 64) { name = "spinner2" } };
        GameInformation gameInformation = Panel("GameInformation").AddComponent<GameInformation>();
        ScorecardDialog scorecard = Panel("Scorecard").AddComponent<ScorecardDialog>();
        WaterDialog waterDialog = Panel("WaterDialog").AddComponent<WaterDialog>();
        MouseControl mouseControl = Root("MouseControl", Vector3.zero).AddComponent<MouseControl>();

        // Last, so that the other objects have started when the game is set up.
        GameManager manager = Root("GameManager", Vector3.zero).AddComponent<GameManager>();
        manager.arguments = arguments;
        manager.golfBall = ball;
        manager.aimStick = aimStick;
        manager.gameCamera = gameCamera;
        manager.mapCamera = mapCamera;
        manager.gameInformation = gameInformation;
        manager.scorecardDialog = scorecard;
        manager.waterDialog = waterDialog;
        manager.loadingSpinner = loading;
        manager.mapUI = mapUI;
        manager.mouseControl = mouseControl;
        manager.cupPrefab = cup;
        manager.flagstickPrefab = flagstick;
        return manager;
    }

    static GameObject Root(string name, Vector3 position)
    {
        GameObject root = new GameObject(name);
        root.transform.position = position;
        return root;
    }

    /// <summary>
    /// A ground box 1 m deep whose top is at y = top.
    /// </summary>
    static void Ground(string name, float x, float z, float width, float length, float top = 0f)
    {
        Root(name, new Vector3(x, top - 0.5f, z)).AddComponent<BoxCollider>().size = new Vector3(width, 1f, length);
    }

    static GameObject Marker(string name, GameObject map)
    {
        GameObject marker = new GameObject(name);
        marker.transform.SetParent(map.transform, false);
        marker.AddComponent<TextMeshPro>();
        return marker;
    }

    static GameObject Panel(string view)
    {
        GameObject panel = new GameObject(view);
        panel.AddComponent<UIDocument>().visualTreeAsset = Resources.Load<VisualTreeAsset>("UI/" + view);
        return panel;
    }
}

/*
 * Integration tests that load a whole game from a course or range JSON file through Game, send
 * shots as JSON strings and step FrameLoop, plus small scenes built from single components after
 * Scene.Clear. The Decal helper reads a ring's state as the material name of the DecalProjector
 * found by its own name and its parent's name, and First throws if there is none. Shot tests keep
 * one order: Send, WaitFor shotLaunched, StepUntil shotEnded, one more Step before the rings are
 * read, and StepUntil handledShot before another shot is sent.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.HighDefinition;
using Xunit;

/// <summary>
/// The camera, the target rings and the components the example's scene does not hold.
/// </summary>
public class ComponentTests
{
    static string Decal(string name, string parent) =>
        Object.FindObjectsOfType<DecalProjector>().First(d => d.name == name && d.transform.parent.name == parent).material.name;

    [Fact]
    public void GameCameraSitsBehindTheBallFollowsItAndTiltsUp()
    {
        using var game = new Game("course.json");
        Camera camera = game.manager.gameCamera.GetComponent<Camera>();
        Vector3 ball = game.ball.transform.position;
        FrameLoop.Step();
        // At rest the camera is expected 2 up and 5 back along -z from the ball, looking along +z.
        Assert.True(Vector3.Distance(ball + new Vector3(0, 2, -5), camera.transform.position) < 0.02f);
        Assert.True(camera.transform.forward.z > 0.99f);
        Assert.Equal(-0.1f, camera.projectionMatrix.m02, 4);
        Assert.Equal(40f, camera.fieldOfView);

        game.Send("{\"type\":\"shot\",\"shot\":{\"ballSpeed\":150,\"verticalLaunchAngle\":11,\"horizontalLaunchAngle\":0,\"spinAxis\":0,\"spinSpeed\":2700}}");
        game.WaitFor(() => game.ball.shotLaunched);
        FrameLoop.Step(150);
        Vector3 flying = game.ball.transform.position;
        Assert.True(flying.z > 100f);
        // In flight the camera follows along z, staying between 0 and 12 behind the ball.
        Assert.InRange(flying.z - camera.transform.position.z, 0f, 12f);
        Assert.Equal(60f, camera.fieldOfView);
        // m11 of a perspective projection is 1/tan(fov/2); 60° gives 1/tan 30° ≈ 1.732, so the
        // matrix follows the wider flight field of view, and m02 back at 0 drops the horizontal
        // off-centre term set at rest.
        Assert.Equal(1f / Mathf.Tan(30f * Mathf.Deg2Rad), camera.projectionMatrix.m11, 3);
        Assert.Equal(0f, camera.projectionMatrix.m02);

        // Not tracking while the shot is in the air: the camera pitches up to keep the ball in view.
        Scene.StepUntil(() => game.mode.handledShot);
        // A kinematic body with shotLaunched set by hand holds the ball 40 up and 30 ahead, so
        // only the camera's reaction is measured over the ten steps.
        game.ball.GetComponent<Rigidbody>().isKinematic = true;
        game.ball.shotLaunched = true;
        game.ball.transform.position = game.ball.transform.position + new Vector3(0, 40, 30);
        float pitch = camera.transform.forward.y;
        FrameLoop.Step(10);
        Assert.True(camera.transform.forward.y > pitch + 0.05f);
    }

    [Fact]
    public void RangeRingLightsWhenTheBallRestsOnFairwayWithinTenOfTheTarget()
    {
        using var game = new Game("range.json");
        FrameLoop.Step();
        Assert.Equal("TargetInactive", Decal("TargetDecal10", "RangeTargetfairway1"));
        // 100 mph must end outside the 10 ring and leave it inactive; 106 mph must end within it
        // and light the inner material.
        foreach (var (mph, lit) in new[] { (100f, "TargetInactive"), (106f, "TargetActiveInner") })
        {
            game.Send($"{{\"type\":\"shot\",\"shot\":{{\"ballSpeed\":{mph},\"verticalLaunchAngle\":16,\"horizontalLaunchAngle\":0,\"spinAxis\":0,\"spinSpeed\":7000}}}}");
            game.WaitFor(() => game.ball.shotLaunched);
            Scene.StepUntil(() => game.ball.shotEnded);
            FrameLoop.Step();
            Assert.Equal(lit, Decal("TargetDecal10", "RangeTargetfairway1"));
            Scene.StepUntil(() => game.mode.handledShot);
        }
    }

    [Fact]
    public void GreenRingsLightByDistanceAndPuttingShowsTheInnerRingOnly()
    {
        // The setup callback removes the first entry of OGSCourseData.holes; the rings checked
        // here sit under GreenTargets_green2.
        using (var game = new Game("course.json", null, () => Object.FindFirstObjectByType<OGSCourseData>().holes.RemoveAt(0)))
        {
            game.Send("{\"type\":\"shot\",\"shot\":{\"ballSpeed\":100,\"verticalLaunchAngle\":20,\"horizontalLaunchAngle\":3,\"spinAxis\":0,\"spinSpeed\":7000}}");
            game.WaitFor(() => game.ball.shotLaunched);
            Scene.StepUntil(() => game.ball.shotEnded);
            FrameLoop.Step();
            // Only the 24 ring lights, with its outer material, while the 3 and 6 rings stay
            // inactive.
            Assert.Equal(new[] { "TargetInactive", "TargetInactive", "TargetActiveOuter" },
                new[] { "TargetDecal3", "TargetDecal6", "TargetDecal24" }.Select(n => Decal(n, "GreenTargets_green2")));
            // 7.9 from the hole: outside an outer gimme of 7 no ring lights.
            GlobalState.gimmeDistances = new[] { 3f, 6f, 7f };
            FrameLoop.Step();
            Assert.Equal("TargetInactive", Decal("TargetDecal24", "GreenTargets_green2"));
        }

        // The config text is edited before loading to switch putting on; the replacement needs
        // that exact spacing, otherwise puttingEnabled stays false.
        using (var game = new Game("course.json", s => s.Replace("\"puttingEnabled\": false", "\"puttingEnabled\": true"), () => Object.FindFirstObjectByType<OGSCourseData>().holes.RemoveAt(0)))
        {
            game.Shot(100, 20, 7000, 0, 3);
            // With putting enabled the 6 ring does not exist at all.
            Assert.DoesNotContain(Object.FindObjectsOfType<DecalProjector>(), d => d.name == "TargetDecal6");
            float distance = Vector3.Distance(game.player.currentPosition, new Vector3(200, 0, 150));
            // v² = 2·a·d with a = 0.6 gives the speed that stops after d, divided by 0.44704 to
            // turn m/s into mph; d = 10 gives √12 ≈ 3.46 m/s ≈ 7.75 mph.
            game.Send($"{{\"type\":\"shot\",\"shot\":{{\"ballSpeed\":{Mathf.Sqrt(2 * 0.6f * distance) / 0.44704f},\"verticalLaunchAngle\":0,\"horizontalLaunchAngle\":0,\"spinAxis\":0,\"spinSpeed\":0}}}}");
            game.WaitFor(() => game.ball.shotLaunched);
            Scene.StepUntil(() => game.ball.shotEnded);
            FrameLoop.Step();
            Assert.Equal("TargetActiveInner", Decal("TargetDecal1", "GreenTargets_green2"));
        }
    }

    [Fact]
    public void RingTriggersSwapMaterialsOnEnterAndExit()
    {
        Scene.Clear();
        var active = new Material { name = "on" };
        var inactive = new Material { name = "off" };
        var rings = new List<DecalProjector>();
        // Both ring types get the same parts: a trigger box, the DecalProjector whose material is
        // read back, and the script added by Type, whose two material fields are set through
        // dynamic.
        foreach (System.Type type in new[] { typeof(RangeTargetRing), typeof(AutoPuttTargetRing) })
        {
            GameObject ring = new GameObject(type.Name);
            ring.AddComponent<BoxCollider>().isTrigger = true;
            rings.Add(ring.AddComponent<DecalProjector>());
            dynamic script = ring.AddComponent(type);
            script.activeMaterial = active;
            script.inactiveMaterial = inactive;
        }
        GameObject ball = new GameObject("ball");
        ball.transform.position = new Vector3(0, 5, 0);
        ball.AddComponent<SphereCollider>().radius = 0.02f;
        ball.AddComponent<Rigidbody>().isKinematic = true;
        // The first step sees the ball 5 above the rings, so the move to the origin is an entry
        // into both triggers.
        FrameLoop.Step();
        ball.transform.position = Vector3.zero;
        FrameLoop.Step();
        // Assert.Same checks that the very material objects are swapped in, not copies.
        Assert.All(rings, r => Assert.Same(active, r.material));
        ball.transform.position = new Vector3(0, 5, 0);
        FrameLoop.Step();
        Assert.All(rings, r => Assert.Same(inactive, r.material));
    }

    [Fact]
    public void DataPanelBuildsLabelAndValueAndSetsTheValue()
    {
        Scene.Clear();
        UIDataPanel panel = new GameObject("carry").AddComponent<UIDataPanel>();
        panel.dataFont = new TMP_FontAsset();
        panel.Init("Carry", "0", 1.5f);
        // A second Init must change nothing: still two children and the first label.
        panel.Init("Ignored", "1");
        TextMeshProUGUI label = panel.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI value = panel.transform.GetChild(1).GetComponent<TextMeshProUGUI>();
        Assert.Equal(2, panel.transform.childCount);
        Assert.Equal(("Carry", 21f), (label.text, label.fontSize));
        Assert.Equal(("0", 42f), (value.text, value.fontSize));
        Assert.Same(panel.dataFont, value.font);
        Assert.Equal(new Vector2(0, 75), ((RectTransform)value.transform).sizeDelta);
        panel.SetValue("212.4");
        Assert.Equal("212.4", value.text);
    }

    [Fact]
    public void MapClickGivesTheWorldPointUnderIt()
    {
        Scene.Clear();
        GameObject cameraObject = new GameObject("MapCamera");
        cameraObject.transform.position = new Vector3(0, 120, 100);
        // Looking straight down from 120 with an orthographic size of 50, the view spans 100 along
        // z, centred on z = 100.
        cameraObject.transform.rotation = Quaternion.Euler(90, 0, 0);
        Camera camera = cameraObject.AddComponent<Camera>();
        camera.orthographic = true;
        camera.orthographicSize = 50;
        GameObject map = new GameObject("Map");
        map.AddComponent<RectTransform>().sizeDelta = new Vector2(400, 300);
        // With the default pivot of 0.5, a 400 by 300 rect centred at (200, 150) covers 0..400 by
        // 0..300.
        map.transform.position = new Vector3(200, 150, 0);
        MapClickToWorld click = map.AddComponent<MapClickToWorld>();
        click.mapCamera = camera;
        FrameLoop.Step();
        var lines = new List<string>();
        Application.LogCallback onLog = (text, stack, type) => lines.Add(text);
        Application.logMessageReceived += onLog;
        click.OnPointerClick(new PointerEventData { position = new Vector2(300, 225) });
        Application.logMessageReceived -= onLog;
        // The click at (300, 225) lies at 0.75 of both sides; z = 100 + 0.25 × 100 = 125, and x =
        // 44.44 is 25 times 1.778, the half-height scaled by the camera's aspect.
        Assert.Contains("Moved object to world position (44.44, 0.00, 125.00) from map click (0.75, 0.75)", lines);
    }

    [Fact]
    public void GrassIsScatteredAndDrawnInBatchesOfAtMost1023()
    {
        Scene.Clear();
        GrassSpawner grass = new GameObject("Grass").AddComponent<GrassSpawner>();
        grass.bladeCount = 2500;
        FrameLoop.Step();
        // 2500 blades split into two full batches of 1023 and a rest of 2500 − 2046 = 454.
        Assert.Equal(new[] { 1023, 1023, 454 }, Graphics.instancedBatches.Select(b => b.Length));
        // m03, m13 and m23 are the translation column, so each matrix gives a blade's position.
        Vector3[] blades = Graphics.instancedBatches.SelectMany(b => b).Select(m => new Vector3(m.m03, m.m13, m.m23)).ToArray();
        // All 2500 positions must be distinct, and the range checks below require them to reach
        // near the ±50 edges.
        Assert.Equal(2500, blades.Distinct().Count());
        Assert.All(blades, p => Assert.True(Mathf.Abs(p.x) <= 50 && Mathf.Abs(p.z) <= 50 && p.y == 0));
        Assert.True(blades.Max(p => p.x) > 40 && blades.Min(p => p.z) < -40);
    }
}

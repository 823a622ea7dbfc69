/*
 * Checks the UI Toolkit documents of the started game by element name: their text and display
 * style before and after shots, control messages and clicks sent as UI events. Root and Text look
 * elements up on a panel's UIDocument. Logged captures log lines written while an action runs, for
 * buttons whose effect shows only in the log. The spinner test first builds the scene by hand with
 * the manager disabled; the other tests start a Game and dispose it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;
using Xunit;

/// <summary>
/// The panel, menu, map, scorecard and loading screen of the started game.
/// </summary>
public class PanelTests
{
    /// <summary>
    /// Both helpers look elements up by name, and Text expects a Label of that name to exist.
    /// </summary>
    static VisualElement Root(Component panel) => panel.GetComponent<UIDocument>().rootVisualElement;
    static string Text(VisualElement root, string name) => root.Q<Label>(name).text;

    /// <summary>
    /// Collects every log line written while the action runs; the handler is removed in finally, so
    /// a throwing action doesn't leave it attached.
    /// </summary>
    static List<string> Logged(System.Action action)
    {
        var lines = new List<string>();
        Application.LogCallback onLog = (text, stack, type) => lines.Add(text);
        Application.logMessageReceived += onLog;
        try { action(); }
        finally { Application.logMessageReceived -= onLog; }
        return lines;
    }

    [Fact]
    public void PanelShowsShotFiguresAimHoleAndPlayersInTheDisplayUnits()
    {
        using var game = new Game("course.json");
        VisualElement panel = Root(game.manager.gameInformation);
        // The course aim is 200 m and the setup shows yards, so the distance is 200 times
        // YardsInMeter, rounded, with yd and ft as units. The first hole reads par 4 and 361 yd,
        // and an even score shows as E.
        Assert.Equal(Mathf.Round(200 * OGSUnitConversions.YardsInMeter).ToString(), Text(panel, "distanceText"));
        Assert.Equal("yd", Text(panel, "distanceUnit"));
        Assert.Equal("ft", Text(panel, "elevationUnit"));
        Assert.Equal("Hole 1", Text(panel, "mapHole"));
        Assert.Equal("Par 4", Text(panel, "mapPar"));
        Assert.Equal("361 yd", Text(panel, "mapYardage"));
        Assert.Equal("Alice", Text(panel, "activePlayerName"));
        Assert.Equal("Driver", Text(panel, "activePlayerClub"));
        Assert.Equal("E", Text(panel, "activePlayerScore"));
        // The player list holds a row for every player, the active one included, but the active
        // player's row is hidden.
        List<SecondaryPlayer> others = panel.Q<VisualElement>("playerList").Children().OfType<SecondaryPlayer>().ToList();
        Assert.Equal(new[] { "Alice", "Bob" }, others.Select(p => p.Q<Label>("secondaryPlayerName").text).OrderBy(n => n));
        Assert.Equal(DisplayStyle.None, others.First(p => p.Q<Label>("secondaryPlayerName").text == "Alice").style.display.value);

        game.Shot(150, 11, 2700);
        // Carry is the straight-line distance from start to landing, converted to yards and shown
        // with one decimal; speed and spin are shown as sent.
        float carry = Vector3.Distance(game.ball.positionStarted, game.ball.positionLanded);
        Assert.Equal((carry * OGSUnitConversions.YardsInMeter).ToString("F1"), Text(panel, "carryValue"));
        Assert.InRange(float.Parse(Text(panel, "heightValue")), 60f, 100f);
        Assert.Equal("150.0", Text(panel, "ballSpeedValue"));
        Assert.Equal("2700", Text(panel, "spinValue"));
        Assert.Equal("Pitching Wedge", Text(panel, "activePlayerClub"));
        Assert.Equal("50 FPS", Text(panel, "gameStats"));
        game.manager.gameInformation.ToggleStats();
        Assert.Equal(DisplayStyle.None, panel.Q<Label>("gameStats").style.display.value);
        game.manager.gameInformation.ToggleStats();
        Assert.Equal(DisplayStyle.Flex, panel.Q<Label>("gameStats").style.display.value);

        // Holing out with 5 on the par 4 makes the second player active, and the first player's
        // row now reads +1.
        game.Shot(66, 20, 7000, 0, 3);
        Assert.Equal("Bob", Text(panel, "activePlayerName"));
        Assert.Equal("+1", others.First(p => p.Q<Label>("secondaryPlayerName").text == "Alice").Q<Label>("secondaryPlayerScore").text);
    }

    [Fact]
    public void RangePanelShowsPracticeRangeAndMeters()
    {
        using var game = new Game("range.json");
        VisualElement panel = Root(game.manager.gameInformation);
        // The range setup shows meters: the aim distance reads 150 with unit m, and the distance
        // card is hidden.
        Assert.Equal("Practice Range", Text(panel, "mapHole"));
        Assert.Equal("150", Text(panel, "distanceText"));
        Assert.Equal("m", Text(panel, "distanceUnit"));
        Assert.Equal(DisplayStyle.None, panel.Q<VisualElement>("distanceCard").style.display.value);
        // A spin axis of 5 must put the lateral figure on the right, ending in R. Carry is shown
        // in meters, and the score field reads 1 after one shot.
        game.Shot(150, 11, 2700, 5);
        Assert.Equal(Vector3.Distance(game.ball.positionStarted, game.ball.positionLanded).ToString("F1"), Text(panel, "carryValue"));
        Assert.EndsWith(" R", Text(panel, "lateralValue"));
        Assert.Equal("1", Text(panel, "activePlayerScore"));
    }

    [Fact]
    public void MenuOpensClosesAndRunsItsItems()
    {
        using var game = new Game("course.json");
        VisualElement panel = Root(game.manager.gameInformation), menu = panel.Q<VisualElement>("mainMenu");
        VisualElement scorecard = Root(game.manager.scorecardDialog);
        Assert.Equal(DisplayStyle.None, menu.style.display.value);
        // The menu button toggles the menu, and a pointer down anywhere on the panel closes it
        // when open.
        panel.Q<Button>("ogsButton").SendEvent(new ClickEvent());
        Assert.Equal(DisplayStyle.Flex, menu.style.display.value);
        panel.Q<Button>("ogsButton").SendEvent(new ClickEvent());
        Assert.Equal(DisplayStyle.None, menu.style.display.value);

        panel.Q<Button>("ogsButton").SendEvent(new ClickEvent());
        panel.SendEvent(new PointerDownEvent());
        Assert.Equal(DisplayStyle.None, menu.style.display.value);

        panel.Q<Button>("scorecardButton").SendEvent(new ClickEvent());
        Assert.Equal(DisplayStyle.Flex, scorecard.style.display.value);
        // The effects of these two buttons are checked through the log. Help logs an OpenURL line,
        // and settings logs a request to focus the window titled Launcher, the parent window title
        // read from the setup.
        List<string> log = Logged(() =>
        {
            panel.Q<Button>("helpButton").SendEvent(new ClickEvent());
            panel.Q<Button>("settingsButton").SendEvent(new ClickEvent());
        });
        Assert.Contains(log, l => l.Contains("OpenURL: https://help.fairway-app.example/desktop/"));
        Assert.Contains(log, l => l.StartsWith("WindowFocus: focus the window \"Launcher\""));
        panel.Q<Button>("exitButton").SendEvent(new ClickEvent());
        Assert.True(Application.isQuitting);
    }

    [Fact]
    public void MapFramesBallAndHoleDrawsTheTrailAndAClickSnapsTheAimOrMovesTheBall()
    {
        using var game = new Game("course.json");
        Camera map = game.manager.mapCamera.GetComponent<Camera>();
        // The map camera sits midway between tee and hole, at z = 165 of 330. Its size is half the
        // span over 0.76, plus 2: 330 / 0.76 = 434.2, halved 217.1, plus 2 gives 219.1.
        Assert.Equal(new Vector3(0, 120.03f, 165), map.transform.position);
        Assert.Equal(330f / 0.76f * 0.5f + 2f, map.orthographicSize, 3);
        MapUI mapUI = game.manager.mapUI;
        Assert.Equal(new Vector3(0, 0, 330), new Vector3(mapUI.holeMarker.transform.position.x, 0, mapUI.holeMarker.transform.position.z));
        // Marker texts are in yards, so 200 m to the aim gives 219 and 330 m to the hole gives
        // 361.
        Assert.Equal("219", mapUI.aimMarker.GetComponent<TMPro.TextMeshPro>().text);
        Assert.Equal("361", mapUI.holeMarker.GetComponent<TMPro.TextMeshPro>().text);
        Assert.Equal("Lie: tee", mapUI.mapLieText.text);
        Assert.Equal("Hole 1", mapUI.holeText.text);

        game.Shot(150, 11, 2700);
        LineRenderer trail = game.manager.mapCamera.mapTrail;
        // After the shot the map trail is switched off but keeps its points, and the last point
        // rounds to 248 along z.
        Assert.False(trail.enabled);
        Assert.True(trail.positionCount > 50);
        Assert.Equal(247.6f, trail.GetPosition(trail.positionCount - 1).z, 0);

        // The map shows 400 x 300; its middle is the camera's centre, its top the far end.
        VisualElement mapRender = Root(game.manager.gameInformation).Q<VisualElement>("mapRender");
        Vector3 centre = map.transform.position;
        // In the 400 x 300 map, y = 100 is 50 above the middle row of 150, a third of the
        // half-height. So the aim lands orthographicSize / 3 beyond the centre along z, at the
        // centre's x, on the ground plane.
        mapRender.SendEvent(new PointerDownEvent { localPosition = new Vector3(200, 100, 0) });
        Vector3 aim = game.manager.aimStick.transform.position;
        Assert.Equal(0f, aim.y);
        Assert.Equal(centre.z + map.orthographicSize / 3f, aim.z, 2);
        Assert.Equal(centre.x, aim.x, 2);

        // Holding left shift turns the click into a ball move, and the virtual keyboard is cleared
        // in finally. x = 300 is 100 right of the middle column of 200, half the half-width, so
        // the ball moves orthographicSize * aspect / 2 to the right.
        Keyboard.current = new Keyboard();
        try
        {
            Keyboard.current.leftShiftKey.isPressed = true;
            mapRender.SendEvent(new PointerDownEvent { localPosition = new Vector3(300, 150, 0) });
        }
        finally
        {
            Keyboard.current = null;
        }
        Vector3 ball = game.player.currentPosition;
        Assert.Equal(centre.x + map.orthographicSize * map.aspect / 2f, ball.x, 2);
        // On the rough, 0.06 over its top.
        Assert.Equal(0.05f, ball.y, 3);

        // With no ground under the click the aim stays on the map's plane, not at the camera.
        Object.Destroy(Object.FindObjectsOfType<BoxCollider>().First(c => c.name == "ob").gameObject);
        // The step lets the destroyed collider leave the scene before the click at the map's right
        // edge, x = 400.
        FrameLoop.Step();
        mapRender.SendEvent(new PointerDownEvent { localPosition = new Vector3(400, 150, 0) });
        Assert.Equal(0f, game.manager.aimStick.transform.position.y);
    }

    [Fact]
    public void ScorecardListsParsAndPlayersAndDoneHidesIt()
    {
        using var game = new Game("course.json");
        game.Shot(150, 11, 2700);
        game.Shot(66, 20, 7000, 0, 3);
        game.Control(ControlCommand.Scorecard);
        VisualElement card = Root(game.manager.scorecardDialog);
        Assert.Equal(DisplayStyle.Flex, card.style.display.value);
        // Pars are 4 and 3, so out is 7 and the total is 7, with 0 in the in column.
        Assert.Equal("4", Text(card, "par1"));
        Assert.Equal("3", Text(card, "par2"));
        Assert.Equal("7", Text(card, "parOut"));
        Assert.Equal("0", Text(card, "parIn"));
        Assert.Equal("7", Text(card, "parTotal"));
        List<VisualElement> rows = card.Q<VisualElement>("scorecardBody").Children().ToList();
        Assert.Equal(2, rows.Count);
        // Rows follow the player list. The first player shows 5 on hole 1, a dash for hole 2, and
        // 5 for out and total; the second player shows a dash on hole 1 and a total of 0.
        Assert.Equal(new[] { "Alice", "5", "-", "5", "5" }, new[] { "colLabel", "col1", "col2", "colOut", "colTotal" }.Select(n => Text(rows[0], n)));
        Assert.Equal(new[] { "Bob", "-", "0" }, new[] { "colLabel", "col1", "colTotal" }.Select(n => Text(rows[1], n)));
        card.Q<Button>("doneButton").SendEvent(new ClickEvent());
        Assert.Equal(DisplayStyle.None, card.style.display.value);
    }

    [Fact]
    public void LoadingSpinnerAdvancesAndTheScreenHidesOnceLoaded()
    {
        Scene.Clear();
        // The scene is built with no setup and the manager disabled, so the game never loads and
        // the loading screen stays up.
        GameManager manager = ExampleScene.Build(new[] { "game" });
        manager.enabled = false;
        LoadingSpinner spinner = manager.loadingSpinner;
        VisualElement screen = spinner.uiDocument.rootVisualElement, image = screen.Q<VisualElement>("loadingSpinner");
        var seen = new List<Texture2D>();
        // Over 20 frames each change of background texture is recorded once. The order spinner1,
        // spinner2, spinner0, spinner1 shows the frames advancing and wrapping after the last.
        for (int i = 0; i < 20; i++)
        {
            FrameLoop.Step();
            Texture2D frame = image.style.backgroundImage.value.texture;
            if (frame != null && (seen.Count == 0 || seen[^1] != frame)) seen.Add(frame);
        }
        Assert.Equal(new[] { "spinner1", "spinner2", "spinner0", "spinner1" }, seen.Select(t => t.name));
        Assert.True(screen.visible);
        // Reset here because this scene wasn't made by Game, whose Dispose would reset the frame
        // loop.
        FrameLoop.Reset();

        // A loaded game hides the loading screen through both its visibility and its display
        // style.
        using var game = new Game("range.json");
        VisualElement loaded = game.manager.loadingSpinner.uiDocument.rootVisualElement;
        Assert.False(loaded.visible);
        Assert.Equal(DisplayStyle.None, loaded.style.display.value);
    }
}

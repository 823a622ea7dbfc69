/*
 * Each test starts the example scene through Game with a setup file, which may be edited as text
 * first or trimmed before the first frame. It then plays shots and control messages over the
 * socket and checks game state, player scores and what the server sends back. A shot call returns
 * only after the game mode reports the shot handled, and a control call returns after the server
 * has logged parsing it, so assertions can read state straight after each step. The last test
 * builds the scene without Game to check a missing setup file.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;
using Xunit;

/// <summary>
/// The jobs of the started game, through the GameManager as the example joins it, driven over TCP.
/// </summary>
public class GameTests
{
    /// <summary>
    /// Finds the course data the built scene holds, so it is only meaningful after the scene has
    /// been built.
    /// </summary>
    static OGSCourseData Course() => Object.FindFirstObjectByType<OGSCourseData>();
    /// <summary>
    /// Passed as Game's beforeStart, it runs after the scene is built but before the first frame,
    /// so the round starts with the first hole removed from the course.
    /// </summary>
    static System.Action OnlySecondHole => () => Course().holes.RemoveAt(0);

    [Fact]
    public void EachShotSendsOneResultToTheClient()
    {
        using var game = new Game("range.json");
        game.Shot(150, 11, 2700);
        // Blocks until text holding a result message arrives, so the count below has at least one
        // to find.
        string received = TcpServerTests.Read(game.stream, t => t.Contains("\"type\":\"result\""));
        // Waits, then reads for 300 ms with a condition that never holds, to collect anything sent
        // late; a second result for the same shot would make Assert.Single fail.
        System.Threading.Thread.Sleep(300);
        received += TcpServerTests.Read(game.stream, t => false, 300);
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(received, "\"type\":\"result\""));
        ShotResultData result = JsonUtility.FromJson<ShotResultData>(received);
        Assert.InRange(result.data.carry, 200f, 240f);
        Assert.Equal("alice", result.playerId);
        Assert.Equal("Driver", result.club.name);
        Assert.Equal(150f, result.shot.ballSpeed);
        // The ball must roll past where it landed, further along z, and the trail and the three
        // sample arrays must be filled, with the samples paired one to one.
        Assert.True(result.endPosition.z > result.landPosition.z);
        Assert.True(result.ballTrail.Length > 100);
        Assert.True(result.heightSamples.Length > 10);
        Assert.Equal(result.heightSamples.Length, result.distanceSamples.Length);
        Assert.Equal(result.heightSamples.Length, result.lateralSamples.Length);
    }

    [Fact]
    public void RangeAimsAtTheClubsDistanceAndReturnsTheBallToTheStart()
    {
        using var game = new Game("range.json");
        Vector3 start = game.mode.startPoint.transform.position;
        Assert.True(Vector3.Distance(start, game.ball.transform.position) < 0.01f);
        Assert.Equal(new Vector3(0, 0, 150), game.manager.aimStick.transform.position);

        // Each club step moves both the aim stick and the range target's centre to that club's
        // distance from the start. ClubDown gives the 5 Iron at 160, and one ClubDown followed by
        // two ClubUp is a net step up that ends at index 0, aimed at 210.
        game.Control(ControlCommand.ClubDown);
        RangeTarget target = Object.FindFirstObjectByType<RangeTarget>();
        Assert.Equal("5 Iron", game.player.clubs[game.player.currentClub].name);
        Assert.Equal(start + new Vector3(0, 0, 160), game.manager.aimStick.transform.position);
        Assert.Equal(start + new Vector3(0, 0, 160), target.centerPoint);
        game.Control(ControlCommand.ClubUp);
        game.Control(ControlCommand.ClubUp);
        Assert.Equal(0, game.player.currentClub);
        Assert.Equal(start + new Vector3(0, 0, 210), target.centerPoint);

        // On the range a handled shot puts the ball back on the start point, ready for the next
        // shot, while still counting the stroke.
        game.Shot(150, 11, 2700);
        Assert.Equal(start, game.ball.transform.position);
        Assert.True(GlobalState.readyForShot);
        Assert.False(game.ball.shotLaunched);
        Assert.Equal(1, game.player.shotCountTotal);
    }

    [Fact]
    public void CourseRoundWithAutoPuttScoresBothPlayersAndShowsTheScorecard()
    {
        using var game = new Game("course.json");
        VisualElement scorecard = game.manager.scorecardDialog.GetComponent<UIDocument>().rootVisualElement;
        Player alice = GlobalState.playerList[0], bob = GlobalState.playerList[1];
        Assert.Equal(0.06f, game.ball.transform.position.y, 2);
        Assert.Equal(new Vector3(0, 0, 200), game.manager.aimStick.transform.position);
        Assert.Equal("Driver", alice.clubs[alice.currentClub].name);

        // The first player's drive keeps the turn because the hole isn't finished; the aim moves
        // on to 330 and the club to the pitching wedge.
        game.Shot(150, 11, 2700);
        Assert.Same(alice, game.player);
        Assert.Equal(new Vector3(0, 0, 330), game.manager.aimStick.transform.position);
        Assert.Equal("Pitching Wedge", alice.clubs[alice.currentClub].name);
        game.Shot(66, 20, 7000, 0, 3);
        // On the green 6.3 m from the hole: three putts.
        Assert.Equal(5, alice.scorecard[0]);
        // With putting off, the putts are counted for the player: 2 shots plus 3 putts is 5 on a
        // par 4, so runningScore is 5 - 4 = 1, and the turn passes to the second player with the
        // driver.
        Assert.Equal(1, alice.holesFinished[0]);
        Assert.Equal(1, alice.runningScore);
        Assert.Same(bob, game.player);
        Assert.Equal("Driver", bob.clubs[bob.currentClub].name);
        game.Shot(150, 11, 2700);
        Assert.Same(bob, game.player);
        game.Shot(66, 20, 7000, 0, 3);
        Assert.Equal(5, bob.scorecard[0]);

        // Once both players finish, the mode moves to hole 2, with the first player on turn at
        // that hole's tee, and the scorecard stays hidden.
        Assert.Equal(2, game.mode.currentHole);
        Assert.Same(alice, game.player);
        Assert.Equal(new Vector3(200, 0.06f, 0), alice.currentPosition);
        Assert.NotEqual(DisplayStyle.Flex, scorecard.style.display.value);
        // One shot each on the par 3 second hole. The second player's runningScore of 2 is +1 from
        // hole 1 plus +1 from 4 strokes here, and the scorecard opens by itself once the last hole
        // is done.
        game.Shot(100, 20, 7000, 0, 3);
        Assert.Same(bob, game.player);
        game.Shot(100, 20, 7000, 0, 3);
        Assert.Equal(new[] { 5, 4 }, alice.scorecard[0..2]);
        Assert.Equal(2, bob.runningScore);
        Assert.Equal(DisplayStyle.Flex, scorecard.style.display.value);
    }

    [Fact]
    public void PuttingOnTheGreenUsesThePutterAndTheGimme()
    {
        using var game = new Game("course.json", s => s.Replace("\"puttingEnabled\": false", "\"puttingEnabled\": true"), OnlySecondHole);
        game.Shot(100, 20, 7000, 0, 3);
        Player alice = GlobalState.playerList[0];
        Assert.Same(alice, game.player);
        // With putting on, an approach that reaches the green doesn't finish the hole: the player
        // keeps the turn, holding the putter.
        Assert.Equal(0, alice.holesFinished[0]);
        Assert.Equal("Putter", alice.clubs[alice.currentClub].name);

        // Picks the putt speed from v = sqrt(2 a d), with a = 0.6 m/s² and d the distance to (200,
        // 0, 150), then divides by 0.44704 m/s per mph. At 5 m, sqrt(6) = 2.45 m/s, about 5.5 mph,
        // sent with no launch angle or spin.
        float distance = Vector3.Distance(alice.currentPosition, new Vector3(200, 0, 150));
        game.Shot(Mathf.Sqrt(2 * 0.6f * distance) / 0.44704f, 0, 0);
        Assert.Equal(1, alice.holesFinished[0]);
        Assert.Equal(3, alice.scorecard[0]);
        Assert.Equal(GlobalState.playerList[1], game.player);
    }

    [Fact]
    public void WaterScoresNoStrokeAndOffersDropReHitAndMulligan()
    {
        using var game = new Game("course.json", null, OnlySecondHole);
        Player alice = game.player;
        WaterDialog dialog = game.manager.waterDialog;
        Vector3 tee = alice.currentPosition;

        // This shot ends in the lake: no stroke is counted yet, and the water dialog waits for a
        // choice.
        game.Shot(66, 24, 7000);
        Assert.True(game.ball.isInLake);
        Assert.Equal(0, alice.scorecard[0]);
        Assert.True(dialog.isOpen);
        // After ten more frames, 300 ms of reading must still show a single result message while
        // the dialog stays open.
        FrameLoop.Step(10);
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(TcpServerTests.Read(game.stream, t => false, 300), "\"type\":\"result\""));
        // Drop closes the dialog and counts 1. The new spot must have a fairway or rough collider
        // within 2 m below a point 1 m above it, lie 15 to 30 m from (200, 0, 80), and hold the
        // ball.
        game.Control(ControlCommand.Drop);
        Assert.False(dialog.isOpen);
        Assert.Equal(1, alice.scorecard[0]);
        Assert.True(Physics.Raycast(alice.currentPosition + Vector3.up, Vector3.down, out RaycastHit hit, 2f));
        Assert.Matches("^(fairway|rough)", hit.collider.name);
        Assert.InRange(Vector3.Distance(alice.currentPosition, new Vector3(200, 0, 80)), 15f, 30f);
        Assert.Equal(alice.currentPosition, game.ball.transform.position);

        // A second water shot is answered by clicking the re-hit button directly instead of over
        // TCP; it counts 2 and returns the ball to the drop point, ready to shoot.
        game.Shot(20, 30, 7000);
        Assert.True(dialog.isOpen);
        Vector3 dropped = alice.currentPosition;
        dialog.rehitButton.SendEvent(new ClickEvent());
        Assert.False(dialog.isOpen);
        Assert.Equal(2, alice.scorecard[0]);
        Assert.Equal(dropped, game.ball.transform.position);
        Assert.True(GlobalState.readyForShot);

        // A Mulligan after the third shot keeps the count at 2 and the ball at the drop point.
        game.Shot(20, 30, 7000);
        game.Control(ControlCommand.Mulligan);
        Assert.Equal(2, alice.scorecard[0]);
        Assert.Equal(dropped, game.ball.transform.position);
    }

    [Fact]
    public void ControlMessagesAimChangeClubAndPlayerAndToggleScorecardAndMap()
    {
        using var game = new Game("course.json");
        Transform aim = game.manager.aimStick.transform;
        Vector3 ball = game.ball.transform.position;
        float distance = Vector3.Distance(aim.position, ball);

        // One AimRight turns the aim about 1 degree around the ball, to positive x, and the ball
        // faces it, so forward.x times the distance gives the aim's x.
        game.Control(ControlCommand.AimRight);
        Assert.Equal(1f, Vector3.Angle(Vector3.forward, aim.position - ball), 2);
        Assert.True(aim.position.x > 0);
        Assert.Equal(aim.position.x, game.ball.transform.forward.x * Vector3.Distance(aim.position, ball), 1);
        game.Control(ControlCommand.AimLeft);
        game.Control(ControlCommand.AimLeft);
        Assert.True(aim.position.x < 0);
        // Distance steps are 1 m, so one increase and then two decreases leave the aim 1 m shorter
        // than at the start.
        game.Control(ControlCommand.DistanceIncrease);
        Assert.Equal(distance + 1f, Vector3.Distance(aim.position, ball), 2);
        game.Control(ControlCommand.DistanceDecrease);
        game.Control(ControlCommand.DistanceDecrease);
        Assert.Equal(distance - 1f, Vector3.Distance(aim.position, ball), 2);
        // AimRight sent with the Up state leaves the distance as it was.
        game.Control(ControlCommand.AimRight, ControlDataState.Up);
        Assert.Equal(distance - 1f, Vector3.Distance(aim.position, ball), 2);

        // ClubDown raises the club index and ClubUp lowers it; PlayerDown acts with the Down state
        // as well.
        game.Control(ControlCommand.ClubDown);
        Assert.Equal(1, game.player.currentClub);
        game.Control(ControlCommand.ClubUp);
        Assert.Equal(0, game.player.currentClub);
        game.Control(ControlCommand.PlayerUp);
        Assert.Equal("Bob", game.player.name);
        game.Control(ControlCommand.PlayerDown, ControlDataState.Down);
        Assert.Equal("Alice", game.player.name);

        VisualElement scorecard = game.manager.scorecardDialog.GetComponent<UIDocument>().rootVisualElement;
        // Scorecard and ToggleMap flip visibility on each message; the map starts shown, so the
        // first toggle hides it.
        game.Control(ControlCommand.Scorecard);
        Assert.Equal(DisplayStyle.Flex, scorecard.style.display.value);
        game.Control(ControlCommand.Scorecard);
        Assert.Equal(DisplayStyle.None, scorecard.style.display.value);
        game.Control(ControlCommand.ToggleMap);
        Assert.False(game.manager.mapUI.gameObject.activeSelf);
        game.Control(ControlCommand.ToggleMap);
        Assert.True(game.manager.mapUI.gameObject.activeSelf);
    }

    [Fact]
    public void MouseDragPlaysAShotInMouseMode()
    {
        using var game = new Game("range.json", s => s.Replace("\"mouseMode\": false", "\"mouseMode\": true"));
        // Installs a fresh virtual mouse as the current device; the finally block clears it so
        // later tests don't read it.
        Mouse mouse = Mouse.current = new Mouse();
        try
        {
            // The right button is pressed at (900, 600), dragged up to (900, 300) on the next
            // frame, then released at (920, 900). Two frames after the release the ball must be
            // launched at 140 to 160 mph and 15 to 17 degrees.
            mouse.position.value = new Vector2(900, 600);
            mouse.rightButton.isPressed = true;
            FrameLoop.Step();
            mouse.position.value = new Vector2(900, 300);
            FrameLoop.Step();
            mouse.position.value = new Vector2(920, 900);
            mouse.rightButton.isPressed = false;
            FrameLoop.Step(2);
            Assert.True(game.ball.shotLaunched);
            Assert.InRange(game.ball.shotData.ballSpeed, 140f, 160f);
            Assert.InRange(game.ball.shotData.verticalLaunchAngle, 15f, 17f);
        }
        finally
        {
            Mouse.current = null;
        }
    }

    [Fact]
    public void SetupComesFromTheFileAndAMissingFileIsReported()
    {
        // The setup text is edited for units, elevation and putting, and each assertion reads the
        // loaded value back from GlobalState or the manager.
        using (var game = new Game("course.json", s => s.Replace("\"units\": \"yards\"", "\"units\": \"meters\"")
            .Replace("\"elevation\": 0", "\"elevation\": 1500").Replace("\"puttingEnabled\": false", "\"puttingEnabled\": true")))
        {
            Assert.Equal(OGSDisplayUnits.Metric, GlobalState.displayUnits);
            Assert.Equal(1500f, GlobalState.elevation);
            Assert.True(GlobalState.puttingEnabled);
            Assert.Equal("Launcher", GlobalState.parentWindowTitle);
            Assert.Equal(0.1f, game.manager.gameCamera.horizontalOffset);
            Assert.False(game.manager.mouseControl.enabled);
            Assert.Equal(new[] { "Alice", "Bob" }, GlobalState.playerList.Select(p => p.name));
            Assert.IsType<GameModeCourse>(game.mode);
            Assert.True(GlobalState.gameLoaded);
        }

        // The missing-file case builds the scene without Game, so it hooks the log by hand to
        // collect errors and calls FrameLoop.Reset itself.
        var errors = new System.Collections.Generic.List<string>();
        Application.LogCallback onLog = (text, stack, type) => { if (type == LogType.Error) errors.Add(text); };
        Application.logMessageReceived += onLog;
        Scene.Clear();
        GameManager manager = ExampleScene.Build(new[] { "game", "-setup", "no-such-setup.json" });
        FrameLoop.Step();
        Application.logMessageReceived -= onLog;
        // The missing file is logged as an error, no game mode is created, and the application is
        // asked to quit.
        Assert.Contains("Setup file not found: no-such-setup.json", errors);
        Assert.Null(manager.activeGame);
        Assert.True(Application.isQuitting);
        FrameLoop.Reset();
    }
}

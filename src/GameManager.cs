/*
 * Start runs once. It parses the command line, fills GlobalState, builds the game mode with its
 * players and hands it to the panels and dialogs, then sets up the first shot, and only after that
 * opens the server. Each frame, Update empties the queued shots, then the queued controls, then
 * watches GolfPhysics. Once a launched shot has ended, it reports the result over the server and,
 * two seconds later, lets the game mode finish the shot. Shots are taken only while
 * GlobalState.readyForShot is set. Every aim change passes through SetAimPosition, so the game
 * mode, the aim stick and the ball stay in step.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Starts the game: reads the setup named by -setup and the port named by -port, makes the game
/// mode and its players, joins the panels, cameras and dialogs, and starts the TCP server. Shots and
/// controls arrive on the server's threads, so they are queued and handled in Update.
/// </summary>
public class GameManager : MonoBehaviour
{
    public GameObject golfBall;
    public GameObject aimStick;
    public GameCamera gameCamera;
    public MapCamera mapCamera;
    public GameInformation gameInformation;
    public ScorecardDialog scorecardDialog;
    public WaterDialog waterDialog;
    public LoadingSpinner loadingSpinner;
    public MapUI mapUI;
    public MouseControl mouseControl;
    public GameObject cupPrefab;
    public GameObject flagstickPrefab;

    /// <summary>
    /// The command line; null reads the program's own.
    /// </summary>
    public string[] arguments;
    /// <summary>
    /// Default port; ReadSetup overwrites it from -port before Start creates the server with it.
    /// </summary>
    public int port = 3111;

    public GameMode activeGame;
    public ShotTcpServer server;

    private GolfPhysics golfPhysics;
    /// <summary>
    /// Thread-safe queues, filled by the server's callbacks and by MouseControl, and emptied only
    /// in Update, so the handlers run on the main thread.
    /// </summary>
    private readonly ConcurrentQueue<ShotData> shots = new ConcurrentQueue<ShotData>();
    private readonly ConcurrentQueue<ControlData> controls = new ConcurrentQueue<ControlData>();

    void Start()
    {
        SetupData setup = ReadSetup(arguments ?? Environment.GetCommandLineArgs());
        // A missing setup quits before activeGame is set; Update then keeps returning early and
        // OnDisable finds no server.
        if (setup == null)
        {
            Application.Quit();
            return;
        }

        GlobalState.gameScene = SceneManager.GetActiveScene();
        // Only the exact value "meters" gives metric units; any other value, including none, gives
        // imperial.
        GlobalState.displayUnits = setup.units == "meters" ? OGSDisplayUnits.Metric : OGSDisplayUnits.Imperial;
        GlobalState.puttingEnabled = setup.puttingEnabled;
        GlobalState.elevation = setup.elevation;
        GlobalState.parentWindowTitle = setup.parentWindowTitle;
        GlobalState.activePlayerIndex = 0;
        gameCamera.horizontalOffset = setup.cameraOffset;
        golfPhysics = golfBall.GetComponent<GolfPhysics>();

        // The setup's number is cast without a check: PracticeRange and RangeGame get their own
        // modes, and every other value, including one outside the enum, plays the course.
        GameModes mode = (GameModes)setup.gameMode;
        activeGame = mode == GameModes.PracticeRange ? new GameModeRange(golfBall, aimStick, gameCamera, mapCamera, mode)
            : mode == GameModes.RangeGame ? new GameModeRangeGame(golfBall, aimStick, gameCamera, mapCamera, mode)
            : new GameModeCourse(golfBall, aimStick, gameCamera, mapCamera, mode);
        activeGame.cupPrefab = cupPrefab;
        activeGame.flagstickPrefab = flagstickPrefab;
        foreach (PlayerData player in setup.players)
        {
            activeGame.AddPlayer(player.name, player.id, player.clubs);
        }

        // The callbacks are in place before Setup and OnSetupNextShot run below.
        activeGame.onReadyForShot = RedrawPanel;
        activeGame.onPlayerChanged = RedrawPanel;
        activeGame.onPlayerHoleFinished = strokes => Debug.Log($"{activeGame.GetActivePlayer().name} finished hole {activeGame.currentHole} (+{strokes} to finish)");
        activeGame.onRoundFinished = () =>
        {
            scorecardDialog.DrawBoard();
            scorecardDialog.ShowDialog();
        };

        gameInformation.activeGame = activeGame;
        gameInformation.ballPhysics = golfPhysics;
        gameInformation.mapCamera = mapCamera.GetComponent<Camera>();
        gameInformation.onMoveBallPosition = activeGame.ManuallyMoveBall;
        gameInformation.onSnapAimPoint = SnapAimPoint;
        gameInformation.onScorecardToggle = ToggleScorecard;
        mapUI.activeGame = activeGame;
        // The dialog's buttons call the game mode directly; the matching network controls in
        // HandleControl also hide the dialog first.
        waterDialog.dropButton.clicked += activeGame.TakeDrop;
        waterDialog.rehitButton.clicked += activeGame.TakeReHit;
        waterDialog.mulliganButton.clicked += activeGame.TakeMulligan;
        mouseControl.enabled = setup.mouseMode;
        // Mouse shots join the same queue as network shots, so they pass the same readyForShot
        // check in HandleShot.
        mouseControl.Init(shots.Enqueue);

        gameInformation.Init();
        gameInformation.ConfigureMenu(mode);
        // Setup comes before OnSetupNextShot, which readies the first shot; the server is opened
        // only after both.
        activeGame.Setup();
        activeGame.OnSetupNextShot();

        server = new ShotTcpServer(port, shots.Enqueue, controls.Enqueue);
        server.Start();
        loadingSpinner.HideScreen();
        GlobalState.gameLoaded = true;
    }

    void OnDisable()
    {
        // server is null when Start quit early, and the null check keeps OnDisable from failing
        // then.
        server?.Stop();
    }

    SetupData ReadSetup(string[] args)
    {
        string path = null;
        // The i + 1 < args.Length bound ignores a flag in the last place, which has no value after
        // it. A repeated flag takes its last value. A -port value that is not an integer makes
        // int.Parse throw, so Start stops before anything is set up.
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "-setup") path = args[i + 1];
            if (args[i] == "-port") port = int.Parse(args[i + 1]);
        }

        // Returns null both when no -setup was given and when the named file does not exist; Start
        // then quits.
        if (path == null || !File.Exists(path))
        {
            Debug.LogError($"Setup file not found: {path ?? "(no -setup given)"}");
            return null;
        }

        return JsonUtility.FromJson<SetupData>(File.ReadAllText(path));
    }

    void Update()
    {
        if (activeGame == null)
        {
            return;
        }

        // Every queued item is taken each frame, shots before controls.
        while (shots.TryDequeue(out ShotData shot))
        {
            HandleShot(shot);
        }

        while (controls.TryDequeue(out ControlData control))
        {
            HandleControl(control);
        }

        // Nothing more to do until a launched shot has also ended.
        if (!golfPhysics.shotLaunched || !golfPhysics.shotEnded)
        {
            return;
        }

        Player player = activeGame.GetActivePlayer();
        // The result is sent on each frame until server.isResultSent turns true or the game mode
        // marks the shot handled.
        if (!server.isResultSent && !activeGame.handledShot)
        {
            server.SendShotResult(golfPhysics, golfPhysics.shotData, player.id, player.clubs[player.currentClub]);
        }

        // Two seconds after the shot ended, the game mode finishes it once. handledShot is set
        // first, so later frames skip this block and the send above until HandleShot clears it for
        // the next shot.
        if (golfPhysics.timeAfterShot > 2f && !activeGame.handledShot)
        {
            activeGame.handledShot = true;
            activeGame.OnShotComplete();
            if (golfPhysics.isInLake)
            {
                waterDialog.ShowDialog();
            }

            server.ResetShotResult();
            RedrawPanel();
        }
    }

    void HandleShot(ShotData shot)
    {
        // A shot that arrives while not ready is dropped, not kept for later.
        if (!GlobalState.readyForShot)
        {
            Debug.Log("Shot dropped: not ready for a shot");
            return;
        }

        // Clearing readyForShot makes any further queued shot drop until it is set again; clearing
        // handledShot lets Update report and finish this one.
        GlobalState.readyForShot = false;
        activeGame.handledShot = false;
        aimStick.SetActive(false);
        activeGame.OnShotStart();

        // A putt needs both conditions: a player for whom IsPutting is true still gets a full
        // launch when putting is disabled.
        bool isPutting = activeGame.GetActivePlayer().IsPutting() && GlobalState.puttingEnabled;
        if (isPutting)
        {
            golfPhysics.PuttShot(shot);
        }
        else
        {
            // The ray starts 1 m above the ball and reaches 2 m down, so it finds a ground
            // collider on groundLayers up to 1 m below the ball. If it hits nothing, hit keeps its
            // default and LaunchShot gets a null collider.
            Physics.Raycast(golfBall.transform.position + Vector3.up, Vector3.down, out RaycastHit hit, 2f, activeGame.groundLayers);
            golfPhysics.LaunchShot(shot, aimStick, hit.collider);
        }

        gameCamera.StartTracking(golfBall, golfBall.transform.position, isPutting);
    }

    void HandleControl(ControlData control)
    {
        // Only the Up state is skipped; every other state of a control acts, and the panel is
        // redrawn after it.
        if (control.state == ControlDataState.Up)
        {
            return;
        }

        Vector3 ball = golfBall.transform.position;
        Vector3 toAim = aimStick.transform.position - ball;
        switch (control.command)
        {
            case ControlCommand.AimLeft:
            case ControlCommand.AimRight:
                // Turns the aim point 1 degree about the vertical through the ball, with left
                // negative. An aim point 150 m out moves about 150 × sin 1° ≈ 2.6 m sideways, and
                // its height relative to the ball is kept.
                float degrees = control.command == ControlCommand.AimLeft ? -1f : 1f;
                SetAimPosition(ball + Quaternion.Euler(0, degrees, 0) * toAim);
                break;
            case ControlCommand.DistanceIncrease:
            case ControlCommand.DistanceDecrease:
                // The flattened direction moves the aim point 1 m farther or nearer without
                // changing its height. With the aim straight above the ball, the direction is zero
                // and nothing moves.
                toAim.y = 0f;
                float meters = control.command == ControlCommand.DistanceIncrease ? 1f : -1f;
                SetAimPosition(aimStick.transform.position + toAim.normalized * meters);
                break;
            case ControlCommand.ClubUp:
                activeGame.ClubUp();
                break;
            case ControlCommand.ClubDown:
                activeGame.ClubDown();
                break;
            case ControlCommand.PlayerUp:
            case ControlCommand.PlayerDown:
                int count = activeGame.playerList.Count;
                // PlayerUp steps back through the list and wraps: with three players at index 0,
                // (0 − 1 + 3) % 3 = 2.
                int step = control.command == ControlCommand.PlayerUp ? -1 : 1;
                GlobalState.activePlayerIndex = (GlobalState.activePlayerIndex + step + count) % count;
                activeGame.OnSetupNextShot();
                break;
            case ControlCommand.Drop:
                waterDialog.HideDialog();
                activeGame.TakeDrop();
                break;
            case ControlCommand.ReHit:
                waterDialog.HideDialog();
                activeGame.TakeReHit();
                break;
            case ControlCommand.Mulligan:
                waterDialog.HideDialog();
                activeGame.TakeMulligan();
                break;
            case ControlCommand.Scorecard:
                // This control works only in Course mode, while the menu callback set in Start
                // calls ToggleScorecard in any mode.
                if (activeGame.gameMode == GameModes.Course)
                {
                    ToggleScorecard();
                }
                break;
            case ControlCommand.ToggleMap:
                // Toggles by whether the map object itself is active.
                if (mapUI.gameObject.activeSelf)
                {
                    mapUI.HideMap();
                }
                else
                {
                    mapUI.ShowMap();
                }
                break;
        }

        RedrawPanel();
    }

    void SetAimPosition(Vector3 position)
    {
        // The game mode is told the new point before GetBallStartRotation is read; the ball keeps
        // its position while its rotation is renewed.
        activeGame.UpdateAimPosition(position);
        aimStick.transform.position = position;
        golfPhysics.UpdatePositionAndRotation(golfBall.transform.position, activeGame.GetBallStartRotation());
    }

    void SnapAimPoint(Vector3 position)
    {
        // Puts the point on the ground height GetGroundY finds; when that gives null, the given
        // height stays.
        position.y = activeGame.GetGroundY(position.x, position.z) ?? position.y;
        SetAimPosition(position);
    }

    void ToggleScorecard()
    {
        // The board is redrawn before each toggle, so it is current whenever it opens.
        scorecardDialog.DrawBoard();
        scorecardDialog.ToggleDialog();
    }

    void RedrawPanel()
    {
        gameInformation.RedrawPlayerList();
        gameInformation.UpdateClub();
    }
}

/*
 * Defines the shared game mode base and two modes built on it. GameMode owns the ball, aim stick,
 * cameras and the current ball, aim and hole positions. Its OnSetupNextShot places the ball and
 * aim stick and flags readiness, while subclasses override the Find, Setup and shot hooks.
 * GameModeRange always returns the ball to the StartPoint object, and its aim and target follow
 * the chosen club's distance or a manually set position. GameModeRangeGame adds only fields to the
 * base.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using OGSServer;

public class GameModeRange : GameMode
{
    /// <summary>
    /// Set by CreateTarget when its raycast hits ground.
    /// </summary>
    private RangeTarget rangeTarget;
    public int shotCount;
    public GameModes gameMode;

    public GameModeRange(GameObject _golfBall, GameObject _aimStick, GameCamera _gameCamera, MapCamera _mapCamera, GameModes _gameMode) : base(_golfBall, _aimStick, _gameCamera, _mapCamera, _gameMode) { }

    public override string GetMapInfo()
    {
        return "";
    }

    /// <summary>
    /// Unlike course mode, this does not call base.Setup.
    /// </summary>
    override public void Setup()
    {
        FindStartPoint();
        FindAimPoint();
        CreateTarget();
    }

    private void CreateTarget()
    {
        Vector3 pos = currentAimPosition;
        // Casts from 50 units above the aim point straight down with no length limit.
        Vector3 rayOrigin = new Vector3(pos.x, pos.y + 50f, pos.z);

        if (Physics.Raycast(new Ray(rayOrigin, Vector3.down), out RaycastHit hit, Mathf.Infinity, groundLayers))
        {
            rangeTarget = hit.collider.gameObject.AddComponent<RangeTarget>();
            rangeTarget.golfBall = golfBall;
            rangeTarget.golfPhysics = golfPhysics;
            rangeTarget.SetTargetPosition(pos);
        }
    }

    public override void FindStartPoint()
    {
        startPoint = FindObject("StartPoint");
        if (startPoint == null)
        {
            Debug.LogError($"Unable to find start point of level!");
            return;
        }

        currentBallPosition = startPoint.transform.position;
    }

    public override void FindAimPoint()
    {
        aimPoint = FindObject("AimPoint");
        if (aimPoint == null)
        {
            Debug.LogError($"Unable to find initial aim point of level!");
            return;
        }

        currentAimPosition = aimPoint.transform.position;
        aimStick.transform.position = currentAimPosition;
    }

    /// <summary>
    /// Every range shot resets physics and calls base.OnSetupNextShot, putting the ball back at
    /// currentBallPosition, which stays at the StartPoint.
    /// </summary>
    public override void OnShotComplete()
    {
        base.OnShotComplete();

        mapCamera.StopTrail(false);
        golfPhysics.StopTrail();

        Debug.Log($"Shot completed on range!");

        golfPhysics.Reset();

        // Set the target stick to target position
        aimPoint.transform.position = currentAimPosition;

        base.OnSetupNextShot();
    }

    private void ClubChanged()
    {
        Debug.Log("Club changed, update position");
        Player player = GetActivePlayer();
        // Offset the ball by the current club distance
        Vector3 aimPosition = startPoint.transform.position;
        aimPosition.z += player.clubs[player.currentClub].distance;

        currentAimPosition = aimPosition;

        aimStick.transform.position = currentAimPosition;

        // rangeTarget stays null when CreateTarget's raycast misses the ground, and then this line
        // throws on any club change or aim update.
        rangeTarget.SetTargetPosition(currentAimPosition);
    }

    override public void ClubUp()
    {
        base.ClubUp();
        Debug.Log("ClubUp-range");
        ClubChanged();
    }

    override public void ClubDown()
    {
        base.ClubDown();
        Debug.Log("ClubDown-range");
        ClubChanged();
    }

    /// <summary>
    /// Moves the aim and target but not the aim stick.
    /// </summary>
    override public void UpdateAimPosition(Vector3 newPosition)
    {
        currentAimPosition = newPosition;
        rangeTarget.SetTargetPosition(newPosition);
    }
}
public class GameModeRangeGame : GameMode
{
    public int shotCount;
    public GameModes gameMode = GameModes.RangeGame;

    public GameModeRangeGame(GameObject _golfBall, GameObject _aimStick, GameCamera _gameCamera, MapCamera _mapCamera, GameModes _gameMode) : base(_golfBall, _aimStick, _gameCamera, _mapCamera, _gameMode) { }
}

/// <summary>
/// Base for every mode; subclasses override its virtual hooks and share these fields.
/// </summary>
public class GameMode
{
    public GameModes gameMode;
    public int currentHole = 1;
    public GameObject startPoint;
    public GameObject aimStick;
    public GameObject aimPoint;
    public GameObject golfBall;
    public GolfPhysics golfPhysics;
    public GameObject cupPrefab;
    public GameObject flagstickPrefab;

    private GameCamera gameCamera;
    public MapCamera mapCamera;

    public int previousShotScore = 0;

    /// <summary>
    /// ~4 clears bit 2, so ground raycasts hit every layer except layer 2.
    /// </summary>
    public LayerMask groundLayers = ~4;
    public OGSCourseData courseData;

    public Vector3 currentBallPosition;
    public Vector3 currentHolePosition;
    public Vector3 currentAimPosition;

    /// <summary>
    /// AddPlayer shares this list with GlobalState.playerList, and GlobalState.activePlayerIndex
    /// indexes it.
    /// </summary>
    public List<Player> playerList = new List<Player>();

    public Action onReadyForShot;
    public Action onRoundFinished;       // Called when last player finished hole
    public Action onHoleFinished;        // Called when current player finished hole (game mode specific)
    public Action<int> onPlayerHoleFinished; // Called when current player finished hole
    public Action onPlayerChanged;       // Called when player changed

    public bool handledShot;

    /// <summary>
    /// golfBall must carry a GolfPhysics component, and the map camera is handed the same physics.
    /// </summary>
    public GameMode(GameObject _golfBall, GameObject _aimStick, GameCamera _gameCamera, MapCamera _mapCamera, GameModes _gameMode)
    {
        golfBall = _golfBall;
        aimStick = _aimStick;

        gameCamera = _gameCamera;
        mapCamera = _mapCamera;

        golfPhysics = _golfBall.GetComponent<GolfPhysics>();
        gameMode = _gameMode;
        handledShot = false;

        mapCamera.ballPhysics = golfPhysics;
    }

    /// <summary>
    /// Casts straight down from height 1000 at (x, z) against groundLayers and returns the hit
    /// height, or null on a miss; ground above the start height is not found.
    /// </summary>
    public float? GetGroundY(float x, float z, float rayHeight = 1000f)
    {
        Vector3 origin = new Vector3(x, rayHeight, z);
        if (Physics.Raycast(new Ray(origin, Vector3.down), out RaycastHit hit, Mathf.Infinity, groundLayers))
        {
            return hit.point.y;
        }
        return null;
    }

    /// <summary>
    /// Checks only the root objects of GlobalState.gameScene by exact name and returns the first
    /// match, or null.
    /// </summary>
    public GameObject FindObject(string targetGameObjectName)
    {

        GameObject[] rootObjects = GlobalState.gameScene.GetRootGameObjects();
        foreach (var obj in rootObjects)
        {
            if (obj.name == targetGameObjectName)
            {
                return obj;
            }
        }

        return null;
    }

    public Player GetActivePlayer()
    {
        if (playerList.Count == 0)
        {
            return null;
        }

        // Indexed by GlobalState.activePlayerIndex without a range check.
        return playerList[GlobalState.activePlayerIndex];
    }

    /// <summary>
    /// The scorecard and finished flags have 18 slots, one per hole index. The player's position
    /// copies currentBallPosition at the time of the call.
    /// </summary>
    public void AddPlayer(string name, string id, Club[] clubs)
    {
        Player player = new Player();
        player.currentClub = 0;
        player.clubs = clubs;
        player.index = playerList.Count;
        player.runningScore = 0;
        player.score = 0;
        player.scorecard = new int[18];
        player.id = id;
        player.name = name;
        player.holesFinished = new int[18];
        player.currentPosition = currentBallPosition;
        player.currentSurface = CourseSurface.Tee;
        player.lastPosition = new Vector3(0, 0, 0);

        playerList.Add(player);
        GlobalState.playerList = playerList;
    }

    /// <summary>
    /// Shared end of shot setup: places the aim stick, camera tracking, map endpoints and the ball
    /// at currentBallPosition facing the aim stick, then sets readyForShot and notifies listeners.
    /// </summary>
    public virtual void OnSetupNextShot()
    {
        aimStick.transform.position = currentAimPosition;

        gameCamera.ResetTracking(golfBall, currentBallPosition);

        mapCamera.startPos = currentBallPosition;
        mapCamera.holePos = currentHolePosition;

        Debug.Log("OnSetupNextShot.base");
        golfPhysics.UpdatePositionAndRotation(currentBallPosition, GetBallStartRotation());

        GlobalState.readyForShot = true;

        onReadyForShot?.Invoke();
    }

    public virtual void OnShotStart()
    {
        mapCamera.StartTrail();
    }

    public virtual void OnShotComplete()
    {
        Debug.Log("OnShotComplete.base");

        // Add to player's total, shot count.
        GetActivePlayer().shotCountTotal++;

        aimStick.transform.position = currentAimPosition;
        aimStick.SetActive(true);
    }

    /// <summary>
    /// Heading from the ball to the aim stick, flattened to the horizontal and kept as yaw by
    /// zeroing the quaternion's x and z.
    /// </summary>
    public virtual Quaternion GetBallStartRotation()
    {
        Vector3 ballDirection = (aimStick.transform.position - currentBallPosition).normalized;
        ballDirection.y = 0f;

        Quaternion rotation = Quaternion.LookRotation(ballDirection);
        rotation.x = 0;
        rotation.z = 0;
        return rotation;
    }

    public virtual void ClubUp()
    {
        Debug.Log("ClubUp-gamemode");
        Player player = GetActivePlayer();
        if (player == null)
        {
            return;
        }

        // ClubUp moves to a lower index and stops at 0, while ClubDown moves to a higher index and
        // stops at the last club.
        if (player.currentClub > 0)
        {
            player.currentClub = player.currentClub - 1;
        }
    }

    public virtual void ClubDown()
    {
        Debug.Log("ClubDown-gamemode");
        Player player = GetActivePlayer();
        if (player == null)
        {
            return;
        }

        if (player.currentClub + 1 < player.clubs.Length)
        {
            player.currentClub = player.currentClub + 1;
        }
    }

    public virtual void UpdateAimPosition(Vector3 newPosition)
    {
    }

    public virtual void FindStartPoint() { }
    public virtual void FindAimPoint() { }
    public virtual void Setup() { }

    public virtual void AdvanceShot() { }
    public virtual void TakeMulligan() { }
    public virtual void TakeReHit() { }
    public virtual void TakeDrop() { }
    public virtual void ManuallyMoveBall(Vector3 newPosition) { }
    public virtual string GetMapInfo() { return ""; }
}

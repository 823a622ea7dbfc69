/*
 * Runs stroke play over a course's holes. Setup finds or builds the hole list, places the ball at
 * the first tee, picks an aim point and a club, and adds green and auto-putt components at each
 * cup. After each shot, OnShotComplete counts the stroke and finishes the hole when the ball is
 * holed, within the putting gimme, or auto-putted on the green. It then calls AdvanceShot, which
 * keeps the same player hitting until they finish and then moves to the next unfinished player or
 * the next hole. Turn order, hole data and rule settings are read from GlobalState, while ball,
 * aim and hole positions live in the base GameMode fields. Water shots are not scored in
 * OnShotComplete and wait for a re-hit, mulligan or drop.
 */
using System;
using System.Linq;
using OGSServer;
using UnityEngine;

public class GameModeCourse : GameMode
{
    /// <summary>
    /// Declared with new, so it hides GameMode.gameMode; code reaching this object through a
    /// GameMode reference sees the value passed to the constructor instead.
    /// </summary>
    public new GameModes gameMode = GameModes.Course;
    private Vector3 previousPosition;

    /// <summary>
    /// Distance in world units from the hole's aim point within which FindAimPoint switches to the
    /// pin.
    /// </summary>
    private float thresholdFromAimPoint = 60f;

    public GameModeCourse(GameObject _golfBall, GameObject _aimStick, GameCamera _gameCamera, MapCamera _mapCamera, GameModes _gameMode) : base(_golfBall, _aimStick, _gameCamera, _mapCamera, _gameMode) { }

    public override string GetMapInfo()
    {
        // currentHole is 1-based, so hole 1 reads index 0.
        OGSCourseDataHole hole = courseData.holes[currentHole - 1];
        if (hole == null)
        {
            Debug.LogError($"Unable to find current hole!");
        }

        float distanceToHole = Vector3.Distance(hole.teeLocalPosition, hole.holeLocalPosition);
        if (GlobalState.displayUnits == OGSDisplayUnits.Imperial)
        {
            return $"{Mathf.Round(distanceToHole * OGSUnitConversions.YardsInMeter)} yd";
        }
        else
        {
            return $"{Mathf.Round(distanceToHole)} m";
        }
    }

    public override void FindStartPoint()
    {
        OGSCourseDataHole hole = courseData.holes[currentHole - 1];
        if (hole == null)
        {
            Debug.LogError($"Unable to find current hole!");
        }

        // Only x and z of the tee are kept; the height becomes the ground hit plus 0.06, or stays
        // at the stored tee height if the raycast hits nothing.
        Vector3 spawnPoint = hole.teeLocalPosition;
        
        float? groundY = GetGroundY(spawnPoint.x, spawnPoint.z);
        if (groundY.HasValue)
        {
            spawnPoint.y = groundY.Value + 0.06f;
        }

        currentBallPosition = spawnPoint;
        // OnShotComplete and TakeDrop measure against currentHolePosition.
        currentHolePosition = hole.holeLocalPosition;
    }

    public override void Setup()
    {
        // Find object with [OGSCourse] component for generating targets etc.
        courseData = UnityEngine.Object.FindFirstObjectByType<OGSCourseData>();
        // With no OGSCourseData present, one is added to the OGSCourse object and filled with a
        // copy of each builder hole, in the same order, so hole numbers match the builder's list.
        if (courseData == null)
        {
            var courseBuilder = UnityEngine.Object.FindFirstObjectByType<OGSCourse>();
            if (courseBuilder != null)
            {
                courseData = courseBuilder.gameObject.AddComponent<OGSCourseData>();
                foreach (var hole in courseBuilder.holes)
                {
                    OGSCourseDataHole newHole = new OGSCourseDataHole();
                    newHole.name = hole.name;
                    newHole.teeLocalPosition = hole.teeLocalPosition;
                    newHole.holeLocalPosition = hole.holeLocalPosition;
                    newHole.hasAimPoint = hole.hasAimPoint;
                    newHole.aimLocalPosition = hole.aimLocalPosition;
                    newHole.par = hole.par;

                    courseData.holes.Add(newHole);
                }
            }
        }

        if (courseData == null)
        {
            throw new Exception("Unable to find object with OGSCourse component. Did you add an OGS course details object?");
        }

        // Published globally because AdvanceShot checks the hole count through
        // GlobalState.courseData.
        GlobalState.courseData = courseData;

        Debug.Log($"Found {courseData.holes.Count} holes");

        // Order matters: FindStartPoint sets currentBallPosition, which FindAimPoint measures from
        // and SetPlayerPositions copies to every player. FindAimPoint also reads the active
        // player's scorecard, so players must be added before Setup.
        FindStartPoint();
        FindAimPoint();
        SetPlayerPositions();
        PrepareGreens();
        SetCurrentClub();

        base.Setup();
    }

    /// <summary>
    /// Called from Setup; each call adds new GolfGreen and AutoPuttTarget components to the surface
    /// under every cup.
    /// </summary>
    public void PrepareGreens()
    {
        Debug.Log($"Prepare greens for {courseData.holes.Count} holes");
        for (int i = 0; i < courseData.holes.Count; i++)
        {
            OGSCourseDataHole holeData = courseData.holes[i];

            // Casts from 50 units above the cup straight down with no length limit on
            // groundLayers; a cup with no ground below it is skipped silently.
            Vector3 origin = new Vector3(holeData.holeLocalPosition.x, holeData.holeLocalPosition.y + 50f, holeData.holeLocalPosition.z);
            if (Physics.Raycast(new Ray(origin, Vector3.down), out RaycastHit hit, Mathf.Infinity, groundLayers))
            {
                GolfGreen golfGreen = hit.collider.gameObject.AddComponent<GolfGreen>();
                golfGreen.flagstickPrefab = flagstickPrefab;
                golfGreen.cupPrefab = cupPrefab;
                golfGreen.CreateHoleAtPosition(hit.point);

                // The auto-putt target gets the stored cup position, while the green builds its
                // cup at the ground hit point.
                AutoPuttTarget autoPuttTarget = hit.collider.gameObject.AddComponent<AutoPuttTarget>();
                autoPuttTarget.golfBall = golfBall;
                autoPuttTarget.golfPhysics = golfPhysics;

                autoPuttTarget.SetTargetPosition(holeData.holeLocalPosition);
            }
        }
    }

    /// <summary>
    /// Chooses between the hole's aim point and the pin for currentAimPosition, measuring progress
    /// along the straight tee-to-hole line.
    /// </summary>
    public override void FindAimPoint()
    {
        Player player = GetActivePlayer();

        OGSCourseDataHole hole = courseData.holes[currentHole - 1];

        Vector3 holeDirection = (hole.holeLocalPosition - hole.teeLocalPosition).normalized;

        float ballDistanceToCenter = Vector3.Distance(currentBallPosition, hole.aimLocalPosition);

        // teeToBall and teeToAimPoint are projections onto the tee-to-hole direction. Example: tee
        // at z 0, hole at z 400, aim at z 250. A ball at z 100 on that line is 150 from the aim
        // point and not past it, so the aim point is used. At z 200 it is 50 away, within 60, so
        // the pin is used.
        float teeToBall = Vector3.Dot(currentBallPosition - hole.teeLocalPosition, holeDirection);

        float teeToAimPoint = Vector3.Dot(hole.aimLocalPosition - hole.teeLocalPosition, holeDirection);
        float teeToHole = Vector3.Dot(hole.holeLocalPosition - hole.teeLocalPosition, holeDirection);
        float progress = teeToBall / teeToHole;

        bool passedAimPoint = teeToBall > teeToAimPoint;
        // Being past the aim point along the line counts as near even when the ball is far off to
        // the side.
        bool nearAimPoint = ballDistanceToCenter <= thresholdFromAimPoint || teeToBall > teeToAimPoint;

        Debug.Log($"[aim_point] teeToBall:{teeToBall}, nearAimPoint:{nearAimPoint}, progress:{progress}, passedAimPoint:{passedAimPoint}");
        var currentHoleScore = player.scorecard[CurrentHoleIndex()];

        // Holes without an aim point always aim at the pin.
        if (hole.hasAimPoint && !nearAimPoint)
        {
            Debug.Log("Use aim point!");
            currentAimPosition = hole.aimLocalPosition;
        }
        else
        {
            Debug.Log("Use pin point!");
            currentAimPosition = hole.holeLocalPosition;
        }

        aimStick.transform.position = currentAimPosition;
    }

    /// <summary>
    /// Scans from the current active index around the list, so the current player is chosen again
    /// until their hole is marked finished. Example with three players and active index 2: it
    /// checks 2, 0, 1. Returns -1 when every player has finished the current hole.
    /// </summary>
    private int SelectNextPlayer()
    {
        int currentPlayerIndex = GlobalState.activePlayerIndex;

        // Select next player in array, if they are finished move on.
        for (int i = currentPlayerIndex; i < (currentPlayerIndex + playerList.Count); i++)
        {
            int adjIndex = (i % (playerList.Count));
            Debug.Log($"Checking for next player.. index: {adjIndex}, name: {playerList[adjIndex].name}, finished: {playerList[adjIndex].holesFinished[CurrentHoleIndex()]}");
            if (playerList[adjIndex].holesFinished[CurrentHoleIndex()] == 0)
            {
                return adjIndex;
            }
        }

        return -1;
    }

    private int CurrentHoleIndex()
    {
        return currentHole - 1;
    }

    /// <summary>
    /// Returns the first player, in list order, with no strokes yet on the current hole, or -1.
    /// </summary>
    private int SelectNextOnTee()
    {
        int i = 0;
        foreach (Player player in playerList)
        {
            // First player on the tee..
            if (player.scorecard[CurrentHoleIndex()] == 0)
            {
                return i;
            }
            i++;
        }

        return -1;
    }

    /// <summary>
    /// Returns the index of the first player, in list order, whose score on the current hole is
    /// still 0, or -1.
    /// </summary>
    private int SelectFurthestAway()
    {
        int i = 0;
        foreach (Player player in playerList)
        {
            // First player on the tee..
            if (player.scorecard[CurrentHoleIndex()] == 0)
            {
                return i;
            }
            i++;
        }

        return -1;
    }

    /// <summary>
    /// Increments currentHole and resets surfaces to Tee before FindStartPoint and FindAimPoint
    /// read the new hole; AdvanceShot then sets the active player to 0.
    /// </summary>
    private void AdvanceHole()
    {
        currentHole++;

        // Set all player surfaces to tee
        foreach (Player player in playerList)
        {
            player.currentSurface = CourseSurface.Tee;
        }

        FindStartPoint();
        FindAimPoint();
        SetPlayerPositions();
    }

    /// <summary>
    /// Puts every player at currentBallPosition, which is the tee when called from Setup or
    /// AdvanceHole.
    /// </summary>
    private void SetPlayerPositions()
    {
        foreach (Player player in playerList)
        {
            player.currentPosition = currentBallPosition;
        }
    }

    /// <summary>
    /// Picks the active player's club. On the green after the first shot with putting enabled, it
    /// takes the last club in the array. Otherwise it takes the club whose distance is nearest the
    /// ball-to-aim distance.
    /// </summary>
    private void SetCurrentClub()
    {
        Player activePlayer = GetActivePlayer();
        Debug.Log($"-- SET CURRENT CLUB");

        if (!IsFirstShot() && activePlayer.currentSurface == CourseSurface.Green && GlobalState.puttingEnabled)
        {
            Debug.Log("BALL IS ON GREEN!");
            activePlayer.currentClub = activePlayer.clubs.Length - 1;
            return;
        }

        float distanceFromCenter = Vector3.Distance(currentBallPosition, currentAimPosition);
        int closestIndex = -1;
        int closestDifference = 0;

        int maxDistance = 0;
        int maxDistanceIndex = -1;
        // The loop stops before the last club, so that club is only chosen by the green rule.
        // Example: 150 to aim with clubs 200, 160, 140. 200 is taken first, then 160 is 10 off and
        // replaces it. 140 is also 10 off and does not replace it, because only a strictly smaller
        // difference wins.
        for (int i = 0, count = activePlayer.clubs.Length - 1; i < count; i++)
        {
            // diff is recomputed from closestDifference, the distance of the current best club.
            float diff = Mathf.Abs(distanceFromCenter - closestDifference);
            float currentdiff = Mathf.Abs(distanceFromCenter - activePlayer.clubs[i].distance);
            if (closestIndex < 0 || currentdiff < diff)
            {
                closestIndex = i;
                closestDifference = activePlayer.clubs[i].distance;
            }

            if (activePlayer.clubs[i].distance > maxDistance)
            {
                maxDistance = activePlayer.clubs[i].distance;
            }
        }

        if (closestIndex != activePlayer.currentClub)
        {
            activePlayer.currentClub = closestIndex;
        }
    }

    /// <summary>
    /// Treats having no players as a first shot; otherwise true while the current hole's stroke
    /// count is 0.
    /// </summary>
    private bool IsFirstShot()
    {
        Player player = GetActivePlayer();
        if (player == null)
        {
            return true;
        }

        var currentHoleScore = player.scorecard[CurrentHoleIndex()];
        return currentHoleScore == 0;
    }

    /// <summary>
    /// Moves the ball without adding a stroke. The old position is saved as lastPosition, the new
    /// one is snapped to ground, and OnSetupNextShot copies it into currentBallPosition.
    /// </summary>
    public override void ManuallyMoveBall(Vector3 newPosition)
    {
        golfPhysics.Reset();

        float? groundY = GetGroundY(newPosition.x, newPosition.z);
        if (groundY.HasValue)
        {
            newPosition.y = groundY.Value + 0.06f;
        }

        Player player = GetActivePlayer();
        player.lastPosition = player.currentPosition;
        player.currentPosition = newPosition;

        OnSetupNextShot();
    }

    public override void AdvanceShot()
    {
        golfPhysics.Reset();

        GlobalState.previousPlayerIndex = GlobalState.activePlayerIndex;
        int nextPlayerIndex = SelectNextPlayer();
        if (nextPlayerIndex == -1)
        {
            Debug.Log($"All players have finished hole ({currentHole})");
            // The round ends only when every player has finished the last hole; otherwise the next
            // hole starts with player 0.
            if (currentHole == GlobalState.courseData.holes.Count)
            {
                onRoundFinished();
            }
            else
            {
                AdvanceHole();

                GlobalState.activePlayerIndex = 0;
            }
        }
        else
        {
            GlobalState.activePlayerIndex = nextPlayerIndex;
        }

        // onPlayerChanged and OnSetupNextShot run even when the same player continues or the round
        // has just ended.
        if (onPlayerChanged != null)
        {
            onPlayerChanged();
        }

        OnSetupNextShot();
    }

    /// <summary>
    /// Copies the active player's stored position into currentBallPosition before aiming and club
    /// choice, so callers must update that position first.
    /// </summary>
    public override void OnSetupNextShot()
    {
        Debug.Log("OnSetupNextShot.course");
        Player player = GetActivePlayer();

        currentBallPosition = player.currentPosition;
        FindAimPoint();
        SetCurrentClub();

        base.OnSetupNextShot();
    }

    public override void OnShotStart()
    {
        base.OnShotStart();
    }

    public override void OnShotComplete()
    {
        base.OnShotComplete();

        mapCamera.StopTrail(true);
        golfPhysics.HideTrail();

        Debug.Log("OnShotComplete.course: " + golfPhysics.currentSurface);
        Player player = GetActivePlayer();

        // Water, river or lake shots return before scoring, moving the player or calling
        // AdvanceShot, leaving the ball for TakeReHit, TakeMulligan or TakeDrop.
        if (golfPhysics.isInLake || golfPhysics.currentSurface == CourseSurface.Water || golfPhysics.currentSurface == CourseSurface.River)
        {
            Debug.Log("Ball in the lake/water!");
            return;
        }

        // Each counted shot adds one stroke to the total and to the current hole, and the ball's
        // resting place becomes the player's position.
        previousShotScore = 1;
        player.score += previousShotScore;
        player.scorecard[CurrentHoleIndex()] += previousShotScore;
        player.lastPosition = player.currentPosition;
        player.currentPosition = golfBall.transform.position;
        player.currentSurface = golfPhysics.currentSurface;

        // Holed means the physics flag is set or the ball rests on the Hole or FlagStick surface.
        bool isInHole = golfPhysics.isInHole || player.currentSurface == CourseSurface.Hole || player.currentSurface == CourseSurface.FlagStick;
        if (player.currentSurface == CourseSurface.Green || isInHole)
        {
            float holeDistance = Vector3.Distance(golfBall.transform.position, currentHolePosition);
            // With putting on, the hole finishes only when holed, or when within
            // gimmeDistancePutting, which adds one stroke for the conceded putt; otherwise play
            // continues on the green.
            if (GlobalState.puttingEnabled)
            {
                if (isInHole)
                {
                    FinishHole(player);
                }
                else if (holeDistance <= GlobalState.gimmeDistancePutting)
                {
                    FinishHole(player, 1);
                }
            }
            else
            {
                // Without putting, any green landing finishes the hole with auto-putts scored as
                // floor(distance / 3) + 1, capped at 3. Example: 4 m gives 2, and 10 m gives
                // floor(3.33) + 1 = 4, capped to 3. A holed ball adds 0.
                int score = Mathf.Min(((int)Mathf.Floor(holeDistance / 3f)) + 1, 3);
                Debug.Log($"Auto-putting for +{score} ({holeDistance}m)");
                int inHoleValue = isInHole ? 0 : score;
                FinishHole(player, inHoleValue);
            }
        }

        // Runs in every non-water case, after FinishHole, so SelectNextPlayer already sees the
        // finished flag.
        AdvanceShot();
    }

    /// <summary>
    /// Adds the extra strokes, marks the hole finished, and adds strokes minus par to runningScore.
    /// Example: 5 strokes on a par 4 adds +1. The listener receives only the added strokes.
    /// </summary>
    private void FinishHole(Player player, int addToScore = 0)
    {
        previousShotScore = addToScore;
        player.score += addToScore;
        player.scorecard[CurrentHoleIndex()] += addToScore;

        int holeScore = player.scorecard[CurrentHoleIndex()];
        player.holesFinished[CurrentHoleIndex()] = 1;

        OGSCourseDataHole hole = courseData.holes[CurrentHoleIndex()];

        player.runningScore += holeScore - hole.par;

        onPlayerHoleFinished?.Invoke(addToScore);
    }

    /// <summary>
    /// Searches outward from where the ball entered the hazard for the nearest point over ground
    /// named rough, fairway or first_cut that is no closer to the hole than the entry point. It
    /// then nudges that point further out and snaps it to the ground.
    /// </summary>
    private Vector3? FindDropPosition(Collider hazard, Vector3 entryPos, Vector3 holePos)
    {
        // --- LOCAL PARAMETERS ---
        string[] possibleCollisions = new[] { "rough", "fairway", "first_cut" };
        // Horizontal entry-to-hole distance; candidate points must be at least this far from the
        // hole.
        float fairwayDistanceCheck = Vector2.Distance(new Vector2(entryPos.x, entryPos.z), new Vector2(holePos.x, holePos.z));
        // 24 directions 15 degrees apart, each stepped from 0.5 to 79.5 units in 0.5 steps.
        int rayCount = 24;
        float startDistance = 0.5f;
        float maxRayDistance = 80f;

        float rayStep = 0.5f;
        float sphereCheckRadius = 0.5f;

        float pointNudgeDistance = 2.5f;

        // --- LOCAL VARIABLES ---
        Vector3? pointToStart = null;
        float closestPointDistance = float.MaxValue;
        Vector3 closestPointDirection = Vector3.zero;

        // ----------------------

        for (int i = 0; i < rayCount; i++)
        {
            float angle = 2 * Mathf.PI * i / rayCount; // Full 360 degrees
            Vector3 direction = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));

            // Keep stepping outward until new surface is found, or distance is too far
            for (float dist = startDistance; dist < maxRayDistance; dist += rayStep)
            {
                Vector3 rayPoint = entryPos + direction * dist;
                Vector3 closestPoint = hazard.ClosestPoint(rayPoint);

                // Ensure this isn't a deeply embedded point
                if ((rayPoint - closestPoint).sqrMagnitude > 0.01f) continue;

                // Any overlapping collider other than the hazard can qualify by name prefix, and
                // the point nearest the entry by squared distance wins across all rays.
                Collider[] colliders = Physics.OverlapSphere(rayPoint, sphereCheckRadius);
                foreach (Collider collider in colliders)
                {
                    String foundName = collider.gameObject.name.ToLower();
                    if (collider == hazard) continue;

                    foreach (string item in possibleCollisions)
                    {
                        if (foundName.StartsWith(item.ToLower()) && Vector2.Distance(new Vector2(rayPoint.x, rayPoint.z), new Vector2(holePos.x, holePos.z)) >= fairwayDistanceCheck)
                        {
                            if ((rayPoint - entryPos).sqrMagnitude < closestPointDistance)
                            {
                                pointToStart = rayPoint;
                                closestPointDistance = (rayPoint - entryPos).sqrMagnitude;
                                closestPointDirection = direction;

                                Debug.Log($"--- BEST {foundName}, {pointToStart}");
                            }
                        }
                    }
                }
            }
        }

        if (pointToStart.HasValue)
        {
            Debug.Log($"Nudging point inward..");
            // Moves 2.5 units further along the winning ray, away from the hazard.
            Vector3 inworldPoint = pointToStart.Value + (closestPointDirection.normalized * pointNudgeDistance);

            // Check for the ground by raycasting downward
            RaycastHit groundHit;

            // The ground check starts 2 units above and reaches 5 down; on a miss or a
            // non-qualifying surface, the nudged point is returned at its original height.
            if (Physics.Raycast(inworldPoint + Vector3.up * 2, Vector3.down, out groundHit, 5f))
            {
                string hitName = groundHit.collider.gameObject.name.ToLower();
                if (possibleCollisions.Any(prefix => hitName.StartsWith(prefix)))
                {
                    return groundHit.point;
                }
            }
            return inworldPoint;
        }

        // Null here, since no ray found a qualifying point.
        return pointToStart;
    }

    public override void TakeDrop()
    {
        Debug.Log("Drop from course mode!");
        Player player = GetActivePlayer();
        // The penalty stroke is counted first, so it stays even when the method returns for a
        // missing active collider.
        player.score += 1;
        player.scorecard[CurrentHoleIndex()] += 1;

        if (golfPhysics.activeCollider == null)
        {
            Debug.LogError("No active collider!");
            return;
        }

        golfPhysics.Reset();
        Vector3? dropPosition = FindDropPosition(golfPhysics.activeCollider, golfBall.transform.position, currentHolePosition);
        Debug.Log($"Found point {dropPosition}");
        if (dropPosition.HasValue)
        {
            player.currentPosition = dropPosition.Value;
        }
        else
        {
            Debug.LogError("Could not find nearby drop point!");
        }
        // If no drop point is found, the ball goes back to player.currentPosition, which after a
        // water shot is still the pre-shot spot because OnShotComplete did not update it.
        currentBallPosition = player.currentPosition;

        golfPhysics.UpdatePositionAndRotation(currentBallPosition, GetBallStartRotation());

        OnSetupNextShot();
    }

    /// <summary>
    /// Acts only after a water shot: it adds one penalty stroke and replays from the unchanged
    /// player position.
    /// </summary>
    public override void TakeReHit()
    {
        if (golfPhysics.isInLake || golfPhysics.currentSurface == CourseSurface.Water || golfPhysics.currentSurface == CourseSurface.River)
        {
            Debug.Log("Rehit from course mode!");
            golfPhysics.Reset();

            Player player = GetActivePlayer();
            player.score = player.score + 1;
            player.scorecard[CurrentHoleIndex()] += 1;

            OnSetupNextShot();
            return;
        }

        Debug.Log("Course re-hit not allowed yet..");
    }

    /// <summary>
    /// Same water-only replay as TakeReHit, but without adding a stroke.
    /// </summary>
    public override void TakeMulligan()
    {
        if (golfPhysics.isInLake || golfPhysics.currentSurface == CourseSurface.Water || golfPhysics.currentSurface == CourseSurface.River)
        {
            golfPhysics.Reset();

            OnSetupNextShot();
            return;
        }

        Debug.Log("Course mulligan not allowed yet..");
    }
}

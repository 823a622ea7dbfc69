/*
 * Drives the in-game heads-up display, which is built on a UI Toolkit document. OnEnable looks up
 * the named elements and registers the callbacks. Init must run after it to add one
 * SecondaryPlayer entry per GlobalState player. Each LateUpdate copies shot and ball figures from
 * GolfPhysics into labels, converting units, and refreshes aim distance, hole info and the FPS
 * readout. Clicks on the map image are turned into world positions and passed to
 * onMoveBallPosition or onSnapAimPoint. The menu is hidden by fading its inline opacity, and
 * OnAnimationEnded then removes it from layout.
 */
using UnityEngine;
using UnityEngine.UIElements;
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;

public class GameInformation : MonoBehaviour
{
    public Camera mapCamera;
    public GameMode activeGame;
    public GolfPhysics ballPhysics;
    /// <summary>
    /// Seconds of unscaled time collected before UpdateFPS rewrites the FPS label.
    /// </summary>
    float updateDelay = 0.25f;
    /// <summary>
    /// Raised by OnPointerClick with the clicked ground position when Shift is held.
    /// </summary>
    public Action<Vector3> onMoveBallPosition;
    /// <summary>
    /// Raised by OnPointerClick with the clicked ground position when Shift is not held.
    /// </summary>
    public Action<Vector3> onSnapAimPoint;    
    /// <summary>
    /// Invoked by the scorecard menu item only when something has subscribed.
    /// </summary>
    public Action onScorecardToggle;

    // Player List
    List<SecondaryPlayer> playerListElements = new List<SecondaryPlayer>();

    // Elements
    VisualElement root;
    VisualElement distanceCard;
    VisualElement mapRenderButton;
    VisualElement playerList;
    VisualElement mainMenu;
    VisualElement mainMenuItems;
    Label activePlayerName;
    Label activePlayerClub;
    Label activePlayerScore;
    Label gameStats;
    /// <summary>
    /// FPS accumulators; UpdateFPS resets both at the end of each measuring window.
    /// </summary>
    float timeElapsed;
    int frameCount = 0;
    Label distanceText;
    Label distanceUnit;
    Label elevationText;
    Label elevationUnit;
    Label carryValue;
    Label totalValue;
    Label rollValue;
    Label heightValue;
    Label lateralValue;
    Label ballSpeedValue;
    Label spinSpeedValue;
    Label spinAxisValue;
    Label hlaValue;
    Label vlaValue;

    // Templates
    VisualTreeAsset secondaryPlayerTemplate;
    VisualTreeAsset mainMenuTemplate;
    Button settingsButton;
    Button scorecardButton;
    Button exitButton;
    Button helpButton;

    // Map info
    Label mapHole;
    Label mapPar;
    Label mapYardage;
    

    /// <summary>
    /// Every name queried below must exist in the UXML, because the results are used without null
    /// checks. The fields filled here are what every other method relies on.
    /// </summary>
    void OnEnable()
    {
        root = GetComponent<UIDocument>().rootVisualElement;
        distanceCard = root.Q<VisualElement>("distanceCard");
        distanceText = root.Q<Label>("distanceText");
        distanceUnit = root.Q<Label>("distanceUnit");
        elevationText = root.Q<Label>("elevationText");
        elevationUnit = root.Q<Label>("elevationUnit");
        carryValue = root.Q<Label>("carryValue");
        totalValue = root.Q<Label>("totalValue");
        rollValue = root.Q<Label>("rollValue");
        heightValue = root.Q<Label>("heightValue");
        lateralValue = root.Q<Label>("lateralValue");
        ballSpeedValue = root.Q<Label>("ballSpeedValue");
        spinSpeedValue = root.Q<Label>("spinValue");
        spinAxisValue = root.Q<Label>("axisValue");
        hlaValue = root.Q<Label>("hlaValue");
        vlaValue = root.Q<Label>("vlaValue");
        mapHole = root.Q<Label>("mapHole");
        mapPar = root.Q<Label>("mapPar");
        mapYardage = root.Q<Label>("mapYardage");
        gameStats = root.Q<Label>("gameStats");
        // Loaded by path from a Resources folder; Init instantiates the first once per player.
        secondaryPlayerTemplate = Resources.Load<VisualTreeAsset>("UI/SecondaryPlayer");
        mainMenuTemplate = Resources.Load<VisualTreeAsset>("UI/MenuItem");
        root.Q<Button>("ogsButton").clicked += HandleMenuClick;
        mainMenu = root.Q<VisualElement>("mainMenu");

        // Init values
        carryValue.text = "0";
        totalValue.text = "0";
        rollValue.text = "0";
        heightValue.text = "0";
        lateralValue.text = "0";
        ballSpeedValue.text = "0";
        spinSpeedValue.text = "0";
        spinAxisValue.text = "0";
        hlaValue.text = "0";
        vlaValue.text = "0";

        // Map components
        mapRenderButton = root.Q<VisualElement>("mapRender");

        activePlayerName = root.Q<Label>("activePlayerName");
        activePlayerClub = root.Q<Label>("activePlayerClub");
        activePlayerScore = root.Q<Label>("activePlayerScore");
        playerList = root.Q<VisualElement>("playerList");

        // Registered for the trickle-down phase, so the map sees the pointer-down on its way to
        // any child it contains.
        mapRenderButton.RegisterCallback<PointerDownEvent>(OnPointerClick, TrickleDown.TrickleDown);

        // Menu items
        mainMenuItems = root.Q<VisualElement>("mainMenuItems");
        settingsButton = root.Q<Button>("settingsButton");
        scorecardButton = root.Q<Button>("scorecardButton");
        exitButton = root.Q<Button>("exitButton");
        helpButton = root.Q<Button>("helpButton");

        // Main Menu
        settingsButton.RegisterCallback<ClickEvent>(OnSettingsClick, TrickleDown.NoTrickleDown);
        scorecardButton.RegisterCallback<ClickEvent>(OnScorecardClick, TrickleDown.NoTrickleDown);
        exitButton.RegisterCallback<ClickEvent>(OnExitClick, TrickleDown.NoTrickleDown);
        helpButton.RegisterCallback<ClickEvent>(OnHelpClick, TrickleDown.NoTrickleDown);

        // Callbacks
        root.RegisterCallback<PointerDownEvent>(OnBackgroundClick, TrickleDown.NoTrickleDown);
        mainMenu.RegisterCallback<TransitionEndEvent>(OnAnimationEnded, TrickleDown.NoTrickleDown);
        // HideMenu only clears opacity, so display is also set directly here and the menu starts
        // out of layout without waiting for OnAnimationEnded.
        HideMenu();
        mainMenu.style.display = DisplayStyle.None;
    }

    /// <summary>
    /// The menu button's handler and the menu and background callbacks are removed; the map's
    /// handler stays attached.
    /// </summary>
    void OnDisable()
    {
        Debug.Log("Unregister!");
        // The menu button is queried again by name because no field keeps it; the query must find
        // the element registered in OnEnable.
        root.Q<Button>("ogsButton").clicked -= HandleMenuClick;
        settingsButton.UnregisterCallback<ClickEvent>(OnSettingsClick);
        scorecardButton.UnregisterCallback<ClickEvent>(OnScorecardClick);
        exitButton.UnregisterCallback<ClickEvent>(OnExitClick);
        helpButton.UnregisterCallback<ClickEvent>(OnHelpClick);
        root.UnregisterCallback<PointerDownEvent>(OnBackgroundClick);
        mainMenu.UnregisterCallback<TransitionEndEvent>(OnAnimationEnded);
    }

    /// <summary>
    /// Each call appends new entries, so it is meant to run once after OnEnable.
    /// </summary>
    public void Init()
    {
        Player activePlayer = GlobalState.GetActivePlayer();
        if (activePlayer != null)
        {
            activePlayerName.text = activePlayer.name;
        }

        Debug.Log("Initialize game info...");
        foreach (Player player in GlobalState.playerList)
        {
            // Instantiate returns a container; only the SecondaryPlayer found inside it is added.
            // playerListElements is filled in GlobalState.playerList order, and RedrawPlayerList
            // indexes both lists with the same number.
            SecondaryPlayer secondaryPlayer = secondaryPlayerTemplate.Instantiate().Q<SecondaryPlayer>();            
            playerList.Add(secondaryPlayer);
            playerListElements.Add(secondaryPlayer);
            secondaryPlayer.Init(player.name);
        }

        RedrawPlayerList();

        // The practice range has no target distance card.
        if (activeGame.gameMode == GameModes.PracticeRange)
        {
            distanceCard.style.display = DisplayStyle.None;
        }
    }

    // Format score for score card
    string FormatScore(int runningScore)
    {
        // Formats a score relative to par: 0 gives "E", 3 gives "+3", and -2 keeps the minus sign
        // from ToString as "-2".
        string score = runningScore.ToString();
        if (runningScore == 0)
        {
            score = "E";
        }
        else if (runningScore > 0)
        {
            score = string.Format("+{0}", runningScore);
        }

        return score;
    }

    public void ToggleStats()
    {        
        // Reads the element's inline display value and flips it between None and Flex.
        if (gameStats.style.display == DisplayStyle.None)
        {
            gameStats.style.display = DisplayStyle.Flex;
        }
        else
        {
            gameStats.style.display = DisplayStyle.None;
        }
    }

    /// <summary>
    /// Called from LateUpdate. With 15 frames counted over 0.25 s, fps = 15 / 0.25 = 60, and the
    /// label shows "60 FPS".
    /// </summary>
    void UpdateFPS()
    {
        frameCount++;
        timeElapsed += Time.unscaledDeltaTime; // Use unscaled to make pause and time manipulation safer for this.

        // Update the calculation only after a certain delay
        if (timeElapsed >= updateDelay)
        {
            float fps = frameCount / timeElapsed;
            gameStats.text = Mathf.RoundToInt(fps).ToString() + " FPS";
            frameCount = 0;
            timeElapsed = 0;
        }
    }

    public void UpdateClub()
    {
        Player activePlayer = GlobalState.GetActivePlayer();
        if (activePlayer == null)
        {
            return;
        }

        // The club name comes from the active player's clubs list at index currentClub.
        activePlayerClub.text = activePlayer.clubs[activePlayer.currentClub].name;
    }

    public void RedrawPlayerList()
    {
        // With no players nothing is updated.
        if (GlobalState.playerList.Count > 0)
        {
            // Update active player stats
            Player activePlayer = GlobalState.GetActivePlayer();
            if (activePlayer != null)
            {
                activePlayerName.text = activePlayer.name;
                // On the practice range the label shows the total shot count instead of a score.
                if (activeGame.gameMode == GameModes.PracticeRange)
                {
                    activePlayerScore.text = activePlayer.shotCountTotal.ToString();
                }
                else
                {                    
                    activePlayerScore.text = FormatScore(activePlayer.runningScore);
                }
            }

            // Only one player... no other stats to show
            if (GlobalState.playerList.Count > 1)
            {
                // Update Player List
                playerList.style.display = DisplayStyle.Flex;
                // Walks Count indices starting at the active player and wraps with modulo. With 4
                // players and active index 2 it visits 2, 3, 0, 1.
                int idx = GlobalState.activePlayerIndex;
                for (int i = idx; i < idx + GlobalState.playerList.Count; ++i)
                {
                    // Get next player, neglecting the active player
                    int playerListIdx = i % GlobalState.playerList.Count;
                    Player otherPlayer = GlobalState.playerList[playerListIdx];
                    string runningScoreText = FormatScore(otherPlayer.runningScore);

                    // Each SecondaryPlayer's score label is found by its element name.
                    Label scoreLabel = playerListElements[playerListIdx].Q<Label>("secondaryPlayerScore");
                    scoreLabel.text = runningScoreText;

                    // Hide active player
                    if (playerListIdx == GlobalState.activePlayerIndex)
                    {
                        playerListElements[otherPlayer.index].style.display = DisplayStyle.None;
                    }
                    else
                    {
                        playerListElements[otherPlayer.index].style.display = DisplayStyle.Flex;
                    }

                    // Reorder elements
                    playerListElements[playerListIdx].BringToFront();
                }
            }
            else
            {
                playerList.style.display = DisplayStyle.None;
            }
        }
    }

    /// <summary>
    /// Shot figures are rewritten every frame while shotLaunched is set, so the labels follow the
    /// ball in flight.
    /// </summary>
    void LateUpdate()
    {
        if (ballPhysics != null && ballPhysics.shotLaunched)
        {
            if (ballPhysics.shotData != null)
            {
                ballSpeedValue.text = ballPhysics.shotData.ballSpeed.ToString("F1");
                spinSpeedValue.text = string.Format("{0}", Mathf.Round(ballPhysics.shotData.spinSpeed));
                spinAxisValue.text = ballPhysics.shotData.spinAxis.ToString("F1");
                hlaValue.text = ballPhysics.shotData.horizontalLaunchAngle.ToString("F1");
                vlaValue.text = ballPhysics.shotData.verticalLaunchAngle.ToString("F1");
            }

            float carryDistance = ballPhysics.ballData.carry;
            float totalDistance = ballPhysics.ballData.total;
            float rollDistance = ballPhysics.ballData.roll;
            float height = ballPhysics.ballData.height;
            float lateralDistance = ballPhysics.ballData.lateral;
            // In imperial mode distances are multiplied by the yards factor and height by the feet
            // factor; otherwise the raw ballData values are shown.
            if (GlobalState.displayUnits == OGSDisplayUnits.Imperial)
            {
                carryDistance *= OGSUnitConversions.YardsInMeter;
                totalDistance *= OGSUnitConversions.YardsInMeter;
                rollDistance *= OGSUnitConversions.YardsInMeter;
                height *= OGSUnitConversions.FeetInMeter;
                lateralDistance *= OGSUnitConversions.YardsInMeter;
            }

            string lateralText = lateralDistance.ToString("F1");
            // The sign picks the side suffix: -2.0 shows "-2.0 L", 2.0 shows "2.0 R", and 0 shows
            // "0.0" with no suffix.
            if (lateralDistance < 0)
            {
                lateralText += " L";
            }
            else if (lateralDistance > 0)
            {
                lateralText += " R";
            }

            carryValue.text = carryDistance.ToString("F1");
            totalValue.text = totalDistance.ToString("F1");
            rollValue.text = rollDistance.ToString("F1");
            heightValue.text = height.ToString("F1");
            lateralValue.text = lateralText;

        }

        if (activeGame != null)
        {
            float aimDistance = Vector3.Distance(activeGame.aimStick.transform.position, ballPhysics.gameObject.transform.position);
            float aimDistanceYards = aimDistance * OGSUnitConversions.YardsInMeter;

            float elevation = activeGame.aimStick.transform.position.y - ballPhysics.gameObject.transform.position.y;
            float elevationFeet = elevation * OGSUnitConversions.FeetInMeter;
            // Only positive values get an explicit "+"; negative values already carry a minus from
            // formatting.
            string elevationSign = elevation > 0 ? "+" : "";
            // Aim distance and elevation update only before launch, so they stay frozen during a
            // shot.
            if (!ballPhysics.shotLaunched)
            {
                if (GlobalState.displayUnits == OGSDisplayUnits.Imperial)
                {
                    distanceText.text = string.Format("{0}", Mathf.Round(aimDistanceYards));
                    elevationText.text = elevationSign + elevationFeet.ToString("#.0");
                    distanceUnit.text = "yd";
                    elevationUnit.text = "ft";
                }
                else
                {
                    distanceText.text = string.Format("{0}", Mathf.Round(aimDistance));
                    elevationText.text = elevationSign + elevation.ToString("#.0");
                    distanceUnit.text = "m";
                    elevationUnit.text = "m";
                }
            }

            if (activeGame.gameMode == GameModes.PracticeRange)
            {
                mapHole.text = "Practice Range";
                mapPar.text = "";
                mapYardage.text = "";
            }
            else if (activeGame.courseData != null && activeGame.courseData.holes.Count > 0)
            {
                // currentHole counts from 1, so the hole data sits at index currentHole - 1.
                OGSCourseDataHole courseDataHole = activeGame.courseData.holes[activeGame.currentHole - 1];
                mapHole.text = string.Format("Hole {0}", activeGame.currentHole);
                mapPar.text = string.Format("Par {0}", courseDataHole.par);
                mapYardage.text = activeGame.GetMapInfo();
            }

            // The FPS readout advances only while activeGame is set.
            UpdateFPS();
        }
    }

    /// <summary>
    /// Converts a press on the map image into a ground position, using the orthographic map
    /// camera's view.
    /// </summary>
    public void OnPointerClick(PointerDownEvent eventData)
    {
        Debug.Log("OnPointerClick");
        bool isShiftPressed = Keyboard.current != null && (Keyboard.current.leftShiftKey.isPressed || Keyboard.current.rightShiftKey.isPressed);

        // Use the visual element's local position directly to map to world space
        Vector2 localPosition = eventData.localPosition;

        float width = mapRenderButton.resolvedStyle.width;
        float height = mapRenderButton.resolvedStyle.height;

        // Normalize position within visual element's bounds
        float normalizedX = Mathf.Clamp01(localPosition.x / width);
        float normalizedY = Mathf.Clamp01(localPosition.y / height);
        normalizedY = 1f - normalizedY; // Invert Y-axis for Unity's coordinate system

        // Calculate world position based on camera's orthographic projection
        float orthoHeight = mapCamera.orthographicSize * 2;
        float orthoWidth = orthoHeight * mapCamera.aspect;

        // The 0..1 values are shifted to be centred on the camera. A press at the centre gives (0,
        // 0), which maps to the point under the camera. A press on the right edge gives worldX =
        // orthoWidth / 2.
        float worldX = (normalizedX - 0.5f) * orthoWidth;
        float worldY = (normalizedY - 0.5f) * orthoHeight;

        // Get the camera's local space position and transpose it to world space based on its own transform
        Vector3 localSpacePosition = new Vector3(worldX, worldY, 0);
        // TransformPoint carries the offset from the camera's local view plane into world space
        // using the camera's position and rotation.
        Vector3 transposedPosition = mapCamera.transform.TransformPoint(localSpacePosition);

        // Since the height (Y) is not reflected in this type of camera projection, force Y to zero afterward
        Vector3 worldPosition = new Vector3(transposedPosition.x, 0, transposedPosition.z);
        Debug.Log($"Moved object to world position {worldPosition} from map click ({normalizedX}, {normalizedY})");
        // Shift plus a press moves the ball; a plain press moves the aim point.
        if (isShiftPressed)
        {
            onMoveBallPosition(worldPosition);
        }
        else
        {
            onSnapAimPoint(worldPosition);
        }
    }

    // Animation callback
    void OnAnimationEnded(TransitionEndEvent evt)
    {
        Debug.Log("OnAnimationEnded");

        // Animation finished and menu is hidden
        if (mainMenu.style.opacity == 0.0f)
        {
            mainMenu.style.display = DisplayStyle.None;
        }
    }

    // Animation call to hide the menu
    void HideMenu()
    {
        // Only opacity changes here; the menu stays in layout until OnAnimationEnded sets display
        // to None.
        mainMenu.style.opacity = 0.0f;
    }

    // Animation call to show the menu
    void ShowMenu()
    {
        // Display is restored so the menu can be seen and laid out while its opacity goes back to
        // 1.
        mainMenu.style.opacity = 1.0f;
        mainMenu.style.display = DisplayStyle.Flex;
    }

    // Handler for when the OGS Button is clicked
    void HandleMenuClick()
    {
        // The toggle tests the inline opacity for exactly 1, the value ShowMenu sets.
        if (mainMenu.style.opacity == 1.0f)
        {
            HideMenu();
        }
        else
        {
            ShowMenu();
        }
    }

    public void ConfigureMenu(GameModes gameMode)
    {
        // Only the practice range changes the menu; other modes leave the scorecard item visible.
        if (gameMode == GameModes.PracticeRange)
        {
            scorecardButton.style.display = DisplayStyle.None;
        }
    }

    public void OnBackgroundClick(PointerDownEvent evt)
    {
        // Stops the pointer-down at the root after hiding the menu's trigger path.
        evt.StopPropagation();
        Debug.Log("Background was clicked...");
        HideMenu();
    }

    void OnScorecardClick(ClickEvent evt)
    {
        evt.StopPropagation();
        Debug.Log("OnScorecardClick");
        if (onScorecardToggle != null)
        {
            onScorecardToggle();
        }
        HideMenu();
    }

    void OnHelpClick(ClickEvent evt)
    {
        evt.StopPropagation();
        Debug.Log("OnHelp");
        // Opens the help page in the system's default handler, then closes the menu.
        Application.OpenURL("https://help.fairway-app.example/desktop/");
        HideMenu();
    }

    void OnExitClick(ClickEvent evt)
    {
        evt.StopPropagation();
        Debug.Log("ExitClick");
        // Quits the application.
        Application.Quit();
    }

    void OnSettingsClick(ClickEvent evt)
    {
        Debug.Log("SettingsClicks");

        // When GlobalState holds a parent window title, focus moves to that window for settings.
        if (GlobalState.parentWindowTitle != null)
        {
            WindowFocus.FocusElectronWindow(GlobalState.parentWindowTitle, ""); // Go back to the electron app
        }

        HideMenu();
        evt.StopPropagation();
    }
}

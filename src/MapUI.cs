/*
 * Keeps the map's markers and labels in step with the active game every frame. LateUpdate reads
 * the ball, hole and aim positions, moves the start, aim and hole markers over them while keeping
 * each marker's own height, and turns the aim and hole markers to the ball-to-hole heading. It
 * writes rounded distances in yards or meters, and scales the markers with the map camera's
 * orthographic size so they keep one on-screen size. HideMap and ShowMap toggle this object, and
 * OffsetPosition lifts it above the ground at the current aim point.
 */
using TMPro;
using UnityEngine;

public class MapUI : MonoBehaviour
{
    public GameObject startMarker;
    public GameObject aimPoint;
    public GameObject aimMarker;
    public GameObject holeMarker;
    public GameObject mapCamera;
    public TextMeshProUGUI holeText;
    public TextMeshProUGUI infoText;
    public TextMeshProUGUI mapLieText;
    public GameMode activeGame;
    public RectTransform mapRectTransform;

    /// <summary>
    /// Fraction of the camera's orthographic size used as marker scale; a size of 67.8 gives a
    /// scale of about 3.39.
    /// </summary>
    float aimReferenceSize = 0.05f;
    float startReferenceSize = 0.05f;

    private void Awake() {
    }

    void Start() {
    }

    public void HideMap()
    {
        gameObject.SetActive(false);
    }

    public void ShowMap()
    {
        gameObject.SetActive(true);
    }

    public void OffsetPosition() {
        // This is the height above the ground; when no ground height is found, 20 is used as the
        // absolute height.
        float bottomOfMap = 20f;
        float? terrainHeight = activeGame.GetGroundY(activeGame.currentAimPosition.x, activeGame.currentAimPosition.z, 1000f);
        if (terrainHeight.HasValue)
        {
            bottomOfMap += terrainHeight.Value;
        }
        this.transform.position = new Vector3(this.transform.position.x, bottomOfMap, this.transform.position.z);
    }

    private void LateUpdate() {
        if (activeGame == null) {
            return;
        }
        // In this mode the hole marker is deactivated every frame, and nothing in this class
        // activates it again.
        if (activeGame.gameMode == GameModes.PracticeRange) {
            holeMarker.SetActive(false);
        }

        Vector3 toTarget = activeGame.currentHolePosition - activeGame.currentBallPosition;
        toTarget.y = 0f;
        float yawAngle = Mathf.Atan2(toTarget.x, toTarget.z) * Mathf.Rad2Deg;
        // Only x and z follow the aim point, so the marker keeps its own map height.
        aimMarker.transform.position = new Vector3(aimPoint.transform.position.x, aimMarker.transform.position.y, aimPoint.transform.position.z);
        TextMeshPro aimTextObject = aimMarker.GetComponentInChildren<TextMeshPro>();
        // This is a 3D distance, so a height difference between the aim point and the ball adds to
        // it.
        float aimDistance = Vector3.Distance(aimPoint.transform.position, activeGame.currentBallPosition);
        if (GlobalState.displayUnits == OGSDisplayUnits.Imperial) {
            float aimDistanceYards = Mathf.Round(aimDistance * OGSUnitConversions.YardsInMeter);
            aimTextObject.text = aimDistanceYards.ToString();
        } else {
            aimTextObject.text = Mathf.Round(aimDistance).ToString();
        }
        aimMarker.transform.rotation = Quaternion.Euler(0f, yawAngle, 0f);
        startMarker.transform.position = new Vector3(activeGame.currentBallPosition.x, startMarker.transform.position.y, activeGame.currentBallPosition.z);
        holeMarker.transform.rotation = Quaternion.Euler(0f, yawAngle, 0f);
        holeMarker.transform.position = new Vector3(activeGame.currentHolePosition.x, holeMarker.transform.position.y, activeGame.currentHolePosition.z);
        // When the aim marker is within 1 unit of the hole marker, the hole label is set to empty
        // text.
        float holeDistanceBetween = Vector3.Distance(holeMarker.transform.position, aimMarker.transform.position);
        TextMeshPro holeTextObject = holeMarker.GetComponentInChildren<TextMeshPro>();
        // The hole label shows the ball-to-hole distance, not the aim-to-hole distance.
        float holeDistance = Vector3.Distance(activeGame.currentHolePosition, activeGame.currentBallPosition);
        if (GlobalState.displayUnits == OGSDisplayUnits.Imperial) {
            float holeDistanceYards = Mathf.Round(holeDistance * OGSUnitConversions.YardsInMeter);
            holeTextObject.text = holeDistanceBetween > 1f ? holeDistanceYards.ToString() : "";
        } else {
            float holeDistanceRounded = Mathf.Round(holeDistance);
            holeTextObject.text = holeDistanceBetween > 1f ? holeDistanceRounded.ToString() : "";
        }

        float orthoSize = mapCamera.GetComponent<Camera>().orthographicSize;
        aimMarker.transform.localScale = Vector3.one * orthoSize * aimReferenceSize;
        startMarker.transform.localScale = Vector3.one * orthoSize * startReferenceSize;
        // The hole marker is scaled with the start marker's reference size.
        holeMarker.transform.localScale = Vector3.one * orthoSize * startReferenceSize;

        if (holeText != null && activeGame != null && activeGame.gameMode == GameModes.Course) {
            // The hole number is written only in course mode.
            holeText.text = $"Hole {activeGame.currentHole}";
        }

        if (infoText != null && activeGame != null) {
            infoText.text = activeGame.GetMapInfo();
        }

        if (mapLieText != null && activeGame != null) {
            string mapLie = activeGame.GetActivePlayer().currentSurface;
            mapLieText.text = "Lie: " + mapLie;
        }
    }
}

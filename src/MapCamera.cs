/*
 * Frames a top-down orthographic map over the line from startPos to holePos and draws the launched
 * ball's path on it as a line. Awake sets up the camera and builds a separate trail object that
 * holds a LineRenderer. Each LateUpdate then turns the view so the start-to-hole direction points
 * up the screen, centres and zooms it, and keeps the line at a fixed pixel width. While
 * ballPhysics reports a launched shot, LateUpdate also appends ball positions to the trail.
 * StartTrail and StopTrail clear the collected points; StopTrail hides the line only when asked,
 * and StartTrail shows it again.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapCamera : MonoBehaviour
{
    public float bottomMargin = 0.12f;
    public float topMargin = 0.12f;
    public float extraPadding = 2f;
    public Vector3 holePos;
    public Vector3 startPos;
    Camera cam;
    GameObject mapTrailParent;
    public LineRenderer mapTrail;
    float defaultVertexDistance = 0.2f;
    /// <summary>
    /// World-space points, already moved into the trail's flat plane; the last one is the reference
    /// for the spacing test.
    /// </summary>
    List<Vector3> trailPositions = new List<Vector3>();
    public GolfPhysics ballPhysics;

    private void Awake()
    {
        cam = GetComponent<Camera>();
        if (cam == null)
        {
            Debug.LogError("TopDownMapCamera script must be attached to a Camera!");
        }

        cam.orthographic = true;
        mapTrailParent = new GameObject("mapTrail");
        mapTrailParent.layer = LayerMask.NameToLayer("MapOnly");
        mapTrail = mapTrailParent.GetComponent<LineRenderer>();
        if (mapTrail == null)
        {
            mapTrail = mapTrailParent.AddComponent<LineRenderer>();
        }
        mapTrail.startWidth = 3;
        mapTrail.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        mapTrail.sortingLayerName = "BallTrail";
        mapTrail.alignment = LineAlignment.TransformZ;
        // Laying the object flat and aligning the line to its Z axis makes the line face straight
        // up toward the camera.
        mapTrailParent.transform.eulerAngles = new Vector3(90, 0, 0);
        var mapTrailMaterial = Resources.Load<Material>("Materials/BallTrailMap");
        if (mapTrailMaterial == null)
        {
            Debug.LogError("Unable to load material!");
        }
        mapTrail.material = mapTrailMaterial;
    }

    private void LateUpdate()
    {
        Vector3 toHole = holePos - startPos;
        toHole.y = 0f;

        // Atan2(x, z) is the heading measured from +Z toward +X; for example, toHole (10, 0, 10)
        // gives 45 degrees.
        float yawDeg = Mathf.Atan2(toHole.x, toHole.z) * Mathf.Rad2Deg;

        transform.rotation = Quaternion.Euler(90f, yawDeg, 0f);

        Vector3 center = (startPos + holePos) * 0.5f;

        // The camera sits a fixed 120 units above the midpoint's height.
        float h = center.y + 120f;
        transform.position = new Vector3(center.x, h, center.z);

        // Determine zoom to ensure hole and ball remain visible, with a bit of
        // empty space at the top and bottom of the map for HUD elements.
        float requiredSize =
            toHole.magnitude / (1f - topMargin - bottomMargin);

        // orthographicSize is half the visible height. A 100-unit hole with both margins at 0.12
        // needs 100 / 0.76 ≈ 131.6 units, so the size is about 65.8 + 2 = 67.8.
        cam.orthographicSize =
            requiredSize * 0.5f + extraPadding;

        // Visible height divided by pixel height gives world units per pixel, so 3 times that
        // keeps the line about 3 pixels wide at any zoom.
        float worldUnitsPerPixelVertical = (2f * cam.orthographicSize) / cam.pixelRect.height;

        float width = 3f * worldUnitsPerPixelVertical;

        mapTrail.widthMultiplier = width;


        if (ballPhysics != null && ballPhysics.shotLaunched)
        {
            Vector3 position = ballPhysics.gameObject.transform.position;
            // The ball's real height is replaced by one 20 units under the camera, so every trail
            // point lies in the same flat plane.
            position.y = transform.position.y - 20f;

            if (trailPositions.Count > 0)
            {
                // A point is added only once the ball is at least 0.2 units from the last point,
                // so frames where the ball stays put add nothing.
                if (Vector3.Distance(trailPositions[trailPositions.Count - 1], position) >= defaultVertexDistance) {
                    trailPositions.Add(position);
                }
            }
            else
            {
                trailPositions.Add(position);
            }
            DrawMapTrail();
        }

    }

    public void StartTrail() {
        trailPositions.Clear();
        mapTrail.enabled = true;
    }

    public void StopTrail(bool hideTrail = false) {
        if (hideTrail)
        {
            mapTrail.enabled = false;
        }
        trailPositions.Clear();
    }

    private void DrawMapTrail()
    {
        // The count is set first so that SetPositions fills exactly the collected points.
        mapTrail.positionCount = trailPositions.Count;
        mapTrail.SetPositions(trailPositions.ToArray());
    }

}

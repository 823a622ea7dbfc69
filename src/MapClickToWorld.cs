/*
 * Turns a click on a UI map image into a ground position, treating the image as showing the
 * orthographic mapCamera's full view. The click becomes a 0–1 position in the image, is scaled to
 * the camera's view size and placed in the camera's local x/y plane, then transformed to world
 * space. It is flattened to y = 0 and passed with the shift state to MoveTo, which only logs it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems; // Required for event system
using UnityEngine.InputSystem;
using OpenGolf.Tools;

public class MapClickToWorld : MonoBehaviour, IPointerClickHandler
{
    public Camera mapCamera;
    private RectTransform mapRectTransform;

    void Start()
    {
        mapRectTransform = GetComponent<RectTransform>();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Get local position within the map image
        Vector2 localPoint;
        // Clicks that cannot be mapped onto the rectangle's plane are ignored.
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(
            mapRectTransform, eventData.position, eventData.pressEventCamera, out localPoint))
            return;

        // False when no keyboard is connected.
        bool isShiftDown = Keyboard.current != null && (Keyboard.current.leftShiftKey.isPressed || Keyboard.current.rightShiftKey.isPressed);

        // Normalize coordinates (0-1)
        float normalizedX = Mathf.InverseLerp(
            -mapRectTransform.rect.width * mapRectTransform.pivot.x,
            mapRectTransform.rect.width * (1 - mapRectTransform.pivot.x),
            localPoint.x);

        // The bounds follow the pivot: width 200 with pivot 0.5 gives -100 to 100, so a local x of
        // 50 maps to 0.75. InverseLerp clamps points outside the bounds to 0 or 1.
        float normalizedY = Mathf.InverseLerp(
            -mapRectTransform.rect.height * mapRectTransform.pivot.y,
            mapRectTransform.rect.height * (1 - mapRectTransform.pivot.y),
            localPoint.y);

        // Convert normalized map coordinates to world space
        float camHeight = mapCamera.orthographicSize * 2;
        float camWidth = camHeight * mapCamera.aspect;

        // Offsets are centered on the camera: normalizedX 0.75 with camWidth 40 gives worldX 5.
        float worldX = (normalizedX - 0.5f) * camWidth;
        float worldZ = (normalizedY - 0.5f) * camHeight;

        // Optionally use camera transform for rotation/offset
        Vector3 offset = new Vector3(worldX, worldZ, 0);
        Vector3 worldPosFromCam = mapCamera.transform.TransformPoint(offset);

        // Assuming ground is at y = 0; flatten position
        Vector3 worldPos = new Vector3(worldPosFromCam.x, 0.0f, worldPosFromCam.z);

        MoveTo(worldPos, isShiftDown);
        Debug.Log($"Moved object to world position {worldPos} from map click ({normalizedX}, {normalizedY})");
    }

    void MoveTo(Vector3 worldPos, bool shiftPressed)
    {
        Debug.Log($"Moving (shift={shiftPressed}) to: " + worldPos);
    }
}

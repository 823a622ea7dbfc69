/*
 * Draws up to three decal rings around a point on the green and lights the innermost ring that
 * contains the landed ball. Start loads the materials and creates a parent object at centerPoint
 * in the game scene. It also adds layer bit 9 to this mesh's rendering layers and builds three
 * rings whose sizes come from the gimme distances. Update runs each frame once golfPhysics is
 * assigned: it resets every ring to the inactive material, hides the outer two in putting mode,
 * and lights at most one ring. SetTargetPosition moves the parent, and the rings move with it.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.SceneManagement;


public class AutoPuttTarget : MonoBehaviour
{
    public GameObject golfBall;
    public GolfPhysics golfPhysics;
    public Vector3 centerPoint = new Vector3(0, 0, 0);

    private GameObject parentObject;

    /// <summary>
    /// The same bit goes into the mesh's renderingLayerMask in Start and into each projector's
    /// decalLayerMask in CreateTarget, so the decals draw on this mesh.
    /// </summary>
    private int decalLayerBit = 1 << 9;
    private Material activeMaterial;
    private Material activeMaterialInner;
    private Material activeMaterialOuter;
    private Material inactiveMaterial;

    private GameObject ring1;
    private GameObject ring2;
    private GameObject ring3;
    /// <summary>
    /// This is ring1's radius, and Update tests the ball distance against it, so it must match the
    /// size ring1 was built with.
    /// </summary>
    private float innerSize = 3.0f;

    void Start()
    {
        activeMaterial = Resources.Load<Material>("Materials/TargetActive");
        activeMaterialInner = Resources.Load<Material>("Materials/TargetActiveInner");
        activeMaterialOuter = Resources.Load<Material>("Materials/TargetActiveOuter");
        inactiveMaterial = Resources.Load<Material>("Materials/TargetInactive");

        // The rings are parented here at local zero, so moving this object recenters all three.
        parentObject = new GameObject("GreenTargets_" + gameObject.name);
        parentObject.transform.position = centerPoint;
        SceneManager.MoveGameObjectToScene(parentObject, GlobalState.gameScene);

        var meshRenderer = GetComponent<MeshRenderer>();
        if (meshRenderer != null)
        {
            // Add to MeshRenderer's renderingLayerMask
            meshRenderer.renderingLayerMask |= (uint)decalLayerBit;
        }

        // GlobalState.gimmeDistances needs at least three entries, since indices 0 to 2 are read
        // here and again in Update.
        innerSize = GlobalState.puttingEnabled ? GlobalState.gimmeDistancePutting : GlobalState.gimmeDistances[0];
        ring1 = CreateTarget(innerSize);
        ring2 = CreateTarget(GlobalState.gimmeDistances[1]);
        ring3 = CreateTarget(GlobalState.gimmeDistances[2]);
    }

    Vector3 GetTargetCenter()
    {
        // Try MeshRenderer first
        MeshRenderer renderer = GetComponent<MeshRenderer>();
        if (renderer != null)
        {
            // This is the center of the world-space bounding box, which can differ from the
            // transform origin.
            return renderer.bounds.center;
        }

        // Fallback to MeshFilter with vertex averaging
        MeshFilter meshFilter = GetComponent<MeshFilter>();
        if (meshFilter != null && meshFilter.sharedMesh != null)
        {
            // Vertices are averaged in local space and then converted to world space by
            // TransformPoint.
            Vector3[] vertices = meshFilter.sharedMesh.vertices;
            Vector3 center = Vector3.zero;

            foreach (Vector3 vertex in vertices)
            {
                center += vertex;
            }

            center /= vertices.Length;
            return transform.TransformPoint(center);
        }

        // Final fallback - use transform position
        return transform.position;
    }

    public void SetTargetPosition(Vector3 newCenterPoint)
    {
        centerPoint = newCenterPoint;
        if (parentObject != null)
        {
            parentObject.transform.position = newCenterPoint;
        }
    }

    GameObject CreateTarget(float radius)
    {
        // The name carries the radius, so a radius of 3 gives "TargetDecal3".
        GameObject decalObject = new GameObject("TargetDecal" + radius.ToString())
        {
            transform =
            {
                position = Vector3.zero,
                rotation = Quaternion.Euler(90, 0, 0)
            }
        };

        var projector = decalObject.AddComponent<DecalProjector>();
        projector.material = inactiveMaterial;
        // Width and height are the diameter, so a radius of 3 gives a 6 by 6 footprint with a
        // projection depth of 12.
        projector.size = new Vector3(radius * 2.0f, radius * 2.0f, 12f);
        projector.fadeFactor = 1f;
        projector.drawDistance = 50f;
        projector.decalLayerMask = (UnityEngine.Rendering.HighDefinition.RenderingLayerMask)decalLayerBit;

        // Passing false keeps the zero local position and the downward rotation relative to the
        // parent.
        decalObject.transform.SetParent(parentObject.transform, false);

        return decalObject;
    }

    void Update()
    {
        if (golfPhysics == null)
        {
            return;
        }
        // In putting mode only ring1 stays visible.
        ring2.SetActive(!GlobalState.puttingEnabled);
        ring3.SetActive(!GlobalState.puttingEnabled);

        DecalProjector projectorRing1 = ring1.GetComponent<DecalProjector>();
        DecalProjector projectorRing2 = ring2.GetComponent<DecalProjector>();
        DecalProjector projectorRing3 = ring3.GetComponent<DecalProjector>();

        // All rings are reset every frame, so a ring stays lit only while the current ball
        // position qualifies.
        projectorRing1.material = inactiveMaterial;
        projectorRing2.material = inactiveMaterial;
        projectorRing3.material = inactiveMaterial;

        if (golfPhysics.isLanded && golfPhysics.currentSurface == CourseSurface.Green)
        {
            // This distance is three-dimensional, so height differences add to it.
            float ballDistance = Vector3.Distance(golfBall.transform.position,
                                                    parentObject.transform.position);
            // The tests run from inner to outer and only the first match lights. With distances
            // {3, 6, 9} outside putting mode, a ball at 4 lights ring2 and a ball at 10 lights
            // none.
            if (ballDistance <= innerSize)
            {
                projectorRing1.material = activeMaterialInner;
            }
            else if (!GlobalState.puttingEnabled && ballDistance <= GlobalState.gimmeDistances[1])
            {
                projectorRing2.material = activeMaterial;
            }
            else if (!GlobalState.puttingEnabled && ballDistance <= GlobalState.gimmeDistances[2])
            {
                projectorRing3.material = activeMaterialOuter;
            }
        }
    }

    public void SetBallDistance()
    {
        
    }
}

/*
 * Draws a circular target on the ground at centerPoint as a projected decal, and highlights it
 * when a ball lands close enough. Start loads the two materials, creates a holder object at
 * centerPoint in the game scene, and adds this object's renderer to a dedicated rendering layer.
 * It then builds the decal ring under the holder. Each Update resets the ring to the inactive
 * material and switches to the active one only while golfPhysics reports a landed ball on the
 * fairway within ringSize of the holder. SetTargetPosition moves the holder, and the ring moves
 * with it.
 */
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using LorviBex.OpenGolfSim.Tools;


public class RangeTarget : MonoBehaviour
{
    public Vector3 centerPoint = new Vector3(0f, 0f, 0f);
    public GameObject golfBall;
    public GolfPhysics golfPhysics;
    /// <summary>
    /// Rendering layer bit 9 is set both on this renderer and in the projector's layer mask, so the
    /// decal lands only on renderers that carry that bit.
    /// </summary>
    int decalLayerBit = 1 << 9;
    GameObject parentObject;
    Material activeMaterial;
    Material inactiveMaterial;
    /// <summary>
    /// In world units, this is both the ring's radius and the largest landing distance that counts
    /// as a hit.
    /// </summary>
    float ringSize = 10;
    GameObject ring;
    private void Start()
    {
        activeMaterial = Resources.Load<Material>("Materials/TargetActiveInner");
        inactiveMaterial = Resources.Load<Material>("Materials/TargetInactive");

        parentObject = new GameObject("RangeTarget" + gameObject.name);
        parentObject.transform.position = centerPoint;

        UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(parentObject, GlobalState.gameScene);

        MeshRenderer mr = GetComponent<MeshRenderer>();
        if (mr != null)
        {
            mr.renderingLayerMask |= (uint)decalLayerBit;
        }
        ring = CreateTarget(ringSize);
    }

    /// <summary>
    /// Uses the renderer's bounds centre; without a renderer, the mean of the mesh vertices in
    /// world space; and without either, the transform position.
    /// </summary>
    Vector3 GetTargetCenter()
    {
        MeshRenderer mr = GetComponent<MeshRenderer>();
        if (mr != null)
            return mr.bounds.center;

        MeshFilter mf = GetComponent<MeshFilter>();
        if (mf != null && mf.sharedMesh != null)
        {
            Vector3[] verts = mf.sharedMesh.vertices;
            Vector3 center = Vector3.zero;
            foreach (var v in verts)
                center += v;

            center /= verts.Length;
            return transform.TransformPoint(center);
        }

        return transform.position;
    }

    public void SetTargetPosition(Vector3 newCenterPoint)
    {
        centerPoint = newCenterPoint;
        // Before Start the holder does not exist yet; the new value is kept in centerPoint and
        // used when Start creates the holder.
        if (parentObject != null) {
            parentObject.transform.position = newCenterPoint;
        }
    }

    GameObject CreateTarget(float radius)
    {
        // A 90-degree turn about X points the projector's forward axis straight down at the
        // ground.
        GameObject ringObject = new GameObject("TargetDecal" + radius.ToString())
        {
            transform =
            {
                position = Vector3.zero,
                rotation = Quaternion.Euler(90f, 0f, 0f)
            }
        };
        DecalProjector decalProjector = ringObject.AddComponent<DecalProjector>();

        decalProjector.material = inactiveMaterial;

        // Width and height are the diameter and the projection depth is 12; a radius of 10 gives a
        // 20 by 20 decal.
        decalProjector.size = new Vector3(radius * 2f, radius * 2f, 12f);
        decalProjector.fadeFactor = 1f;
        decalProjector.drawDistance = 50f;
        decalProjector.decalLayerMask = (RenderingLayerMask)decalLayerBit;
        // Passing false keeps the local values, so the ring sits at the holder's centre, still
        // facing down.
        ringObject.transform.SetParent(parentObject.transform, false);
        return ringObject;
    }

    private void Update()
    {
        if (golfPhysics == null)
        {
            return;
        }

        DecalProjector decalProjector = ring.GetComponent<DecalProjector>();
        // Resetting first means the active look lasts only as long as the conditions below hold.
        decalProjector.material = inactiveMaterial;

        if (
            golfPhysics.isLanded &&
            golfPhysics.currentSurface == CourseSurface.Fairway && 
            Vector3.Distance(golfBall.transform.position, parentObject.transform.position) <= ringSize
        ) {
            decalProjector.material = activeMaterial;
        }
    }

    public void SetBallDistance() {

    }
}

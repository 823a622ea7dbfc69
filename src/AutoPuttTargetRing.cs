/*
 * Swaps this object's DecalProjector material when any collider enters or leaves its trigger,
 * using the projector fetched in Start.
 */
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

public class AutoPuttTargetRing : MonoBehaviour
{
    public Material activeMaterial;
    public Material inactiveMaterial;

    DecalProjector projector;

    public void Start()
    {
        projector = gameObject.GetComponent<DecalProjector>();
    }

    public void OnTriggerEnter(Collider other)
    {
        Debug.Log("OnTriggerEnter!");
        projector.material = activeMaterial;
    }

    public void OnTriggerExit(Collider other)
    {
        Debug.Log("OnTriggerExit!");
        projector.material = inactiveMaterial;
    }
}

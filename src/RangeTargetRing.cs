/*
 * Swaps the DecalProjector material on this object between active and inactive as colliders enter
 * and leave its trigger. Start fetches the projector before these events use it.
 */
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using LorviBex.OpenGolfSim.Tools;


public class RangeTargetRing : MonoBehaviour {
    public Material activeMaterial;
    public Material inactiveMaterial;
    
    DecalProjector projector;
    public void Start() {
        projector = this.gameObject.GetComponent<DecalProjector>();
    }

    public void OnTriggerEnter(Collider other)
    {
        Debug.Log("OnTriggerEnter!");
        // Any collider switches the material, whatever object it belongs to.
        projector.material = activeMaterial;
    }

    public void OnTriggerExit(Collider other)
    {
        Debug.Log("OnTriggerExit!");
        projector.material = inactiveMaterial;
    }
}

/*
 * Scatters bladeCount grass instances once in Start, at random over the square from -areaSize to
 * areaSize on x and z at height zero. Each instance gets a random turn about y and a uniform scale
 * of 0.7 to 1.2. Every frame it draws them all with GPU instancing, using these matrices directly
 * as world positions.
 */
using UnityEngine;

public class GrassSpawner : MonoBehaviour
{
    public Mesh grassMesh;
    public Material grassMaterial;
    public int bladeCount = 10000;
    public float areaSize = 50f;
    private Matrix4x4[] matrices;
    private Vector4[] windOffsets;

    void Start()
    {
        matrices = new Matrix4x4[bladeCount];
        windOffsets = new Vector4[bladeCount];

        for (int i = 0; i < bladeCount; i++)
        {
            Vector3 pos = new Vector3(
                Random.Range(-areaSize, areaSize),
                0,
                Random.Range(-areaSize, areaSize)
            );
            Quaternion rot = Quaternion.Euler(0, Random.Range(0, 360), 0);
            Vector3 scale = Vector3.one * Random.Range(0.7f, 1.2f);

            matrices[i] = Matrix4x4.TRS(pos, rot, scale);
        }
    }

    void Update()
    {
        // Instancing supports max 1023 instances per call
        for (int i = 0; i < bladeCount; i += 1023)
        {
            // The last batch takes the remainder: 10000 blades give nine batches of 1023 and one
            // of 793. The range slice copies that part of the array on every frame.
            int count = Mathf.Min(1023, bladeCount - i);
            Graphics.DrawMeshInstanced(grassMesh, 0, grassMaterial, matrices[i..(i + count)], count);
        }
    }
}

// Stand-in for the engine's cameras, renderers, meshes, materials, audio, gizmos and instanced
// drawing (UnityEngine, UnityEngine.Rendering, HDRP decals): they keep the values set on them and
// draw nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Material : Object { }
    public class Texture2D : Object
    {
        public Texture2D() { }
        public Texture2D(int width, int height) { }
    }

    public class Mesh : Object
    {
        Vector3[] points = new Vector3[0];
        public Bounds bounds { get; set; }
        public Vector3[] vertices
        {
            get => points;
            set
            {
                points = value;
                Vector3 min = value.Aggregate(value[0], (a, v) => new Vector3(Math.Min(a.x, v.x), Math.Min(a.y, v.y), Math.Min(a.z, v.z)));
                Vector3 max = value.Aggregate(value[0], (a, v) => new Vector3(Math.Max(a.x, v.x), Math.Max(a.y, v.y), Math.Max(a.z, v.z)));
                bounds = new Bounds((min + max) * 0.5f, max - min);
            }
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// The getter gives the shared mesh itself, whereas Unity's mesh getter makes and returns
        /// an instance copy.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        /// <summary>
        /// Reads give the assigned material itself, whereas Unity's material getter returns an
        /// instance copy for this renderer.
        /// </summary>
        public Material material { get; set; }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public uint renderingLayerMask { get; set; } = 1;

        public Bounds bounds
        {
            get
            {
                Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                // The world size scales the mesh bounds but ignores rotation, whereas Unity's
                // renderer bounds enclose the rotated mesh.
                Vector3 s = transform.lossyScale, size = mesh.bounds.size;
                return new Bounds(transform.TransformPoint(mesh.bounds.center), new Vector3(Math.Abs(s.x * size.x), Math.Abs(s.y * size.y), Math.Abs(s.z * size.z)));
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public enum LineAlignment { View, TransformZ }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public float startWidth { get; set; } = 1;
        public float endWidth { get; set; } = 1;
        public float widthMultiplier { get; set; } = 1;
        public Gradient colorGradient { get; set; }
        public LineAlignment alignment { get; set; }
        public int positionCount
        {
            get => points.Length;
            set => Array.Resize(ref points, value);
        }
        public void SetPositions(Vector3[] positions) => Array.Copy(positions, points, Math.Min(positions.Length, points.Length));
        public Vector3 GetPosition(int index) => points[index];
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color color, float time) { this.color = color; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; private set; }
        public GradientAlphaKey[] alphaKeys { get; private set; }
        public void SetKeys(GradientColorKey[] colors, GradientAlphaKey[] alphas) { colorKeys = colors; alphaKeys = alphas; }
    }

    public class AudioSource : Behaviour
    {
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true once set, whereas Unity's turns false when playback ends or is
        /// stopped.
        /// </summary>
        public void Play() => isPlaying = true;
    }

    public class Camera : Behaviour
    {
        Matrix4x4? customProjection;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public Rect pixelRect { get; set; } = new Rect(0, 0, Screen.width, Screen.height);
        public float aspect => pixelRect.width / pixelRect.height;

        public Matrix4x4 projectionMatrix
        {
            get => customProjection ?? (orthographic ? Ortho() : Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane));
            set => customProjection = value;
        }
        public void ResetProjectionMatrix() => customProjection = null;

        Matrix4x4 Ortho()
        {
            Matrix4x4 m = Matrix4x4.identity;
            m.m00 = 1f / (orthographicSize * aspect);
            m.m11 = 1f / orthographicSize;
            m.m22 = -2f / (farClipPlane - nearClipPlane);
            m.m23 = -(farClipPlane + nearClipPlane) / (farClipPlane - nearClipPlane);
            return m;
        }

        // Viewport x and y run 0..1 across the view; z is the distance in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Matrix4x4 p = projectionMatrix;
            float x = local.x, y = local.y, z = -local.z;
            float cx = p.m00 * x + p.m01 * y + p.m02 * z + p.m03;
            float cy = p.m10 * x + p.m11 * y + p.m12 * z + p.m13;
            float cw = p.m30 * x + p.m31 * y + p.m32 * z + p.m33;
            return new Vector3(cx / cw * 0.5f + 0.5f, cy / cw * 0.5f + 0.5f, local.z);
        }
    }

    public static class Graphics
    {
        /// The matrices of each instanced draw of the current frame, for a caller to inspect.
        public static readonly List<Matrix4x4[]> instancedBatches = new List<Matrix4x4[]>();

        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count)
        {
            if (count > 1023) throw new ArgumentException("At most 1023 instances a call.");
            instancedBatches.Add(matrices.Take(count).ToArray());
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public static class RectTransformUtility
    {
        // Screen-space overlay: the rect's world x and y are screen pixels.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 p = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            localPoint = new Vector2(p.x, p.y);
            return true;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine.Rendering.HighDefinition
{
    [Flags]
    public enum RenderingLayerMask : uint { Nothing = 0, RenderingLayer1 = 1 }

    public class DecalProjector : MonoBehaviour
    {
        public Material material { get; set; }
        public Vector3 size { get; set; }
        public float fadeFactor { get; set; }
        public float drawDistance { get; set; }
        public RenderingLayerMask decalLayerMask { get; set; }
    }
}

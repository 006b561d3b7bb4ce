// Stand-in of Unity (Mesh, MeshFilter, MeshRenderer, Material): not the real engine; only what src/ uses.
namespace UnityEngine
{
    // Plain holder of the mesh arrays.
    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];

        // Nothing to cull in the stand-in.
        public void RecalculateBounds() { }
    }

    // Stand-in-only: `new Material()` (Unity needs a shader); a plain holder.
    public class Material : Object
    {
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class MeshRenderer : Component
    {
        public Material sharedMaterial;
    }
}

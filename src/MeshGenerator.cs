/*
 * Builds a mesh from a 2D outline of at least three points by using VoHelp2D.ShapeToMesh. It can
 * give every vertex the same color, and it assigns the mesh and the material to the required
 * MeshFilter and MeshRenderer. Generation runs in Awake (edit mode included, because of
 * ExecuteInEditMode), from the "Force Regenerate" context menu, or through CreateGenerator.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Galnefen
{
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    [DisallowMultipleComponent]
    [ExecuteInEditMode]
    public class MeshGenerator : MonoBehaviour
    {
        public List<Vector2> outline;
        public Material material;

        public bool colorVertexes;

        [ColorUsage(true, true)]
        [ShowIfBool("colorVertexes")]
        public Color color;

        public bool generateOnAwake = true;
        public MeshFilter meshFilter { get; private set; }
        public MeshRenderer meshRenderer { get; private set; }

        /// <summary>
        /// Three points is the smallest outline that can make a triangle.
        /// </summary>
        public bool isOutlineValid => outline != null && outline.Count >= 3;

        void Awake()
        {
            // Generate uses these cached references, so they have to be set before it runs.
            meshFilter = GetComponent<MeshFilter>();
            meshRenderer = GetComponent<MeshRenderer>();

            // An invalid outline is skipped quietly here; only a direct Generate call logs a
            // warning.
            if (generateOnAwake && isOutlineValid)
            {
                Generate();
            }
        }

        [ContextMenu("Force Regenerate")]
        public bool Generate()
        {
            if (!isOutlineValid)
            {
                // There's an issue with the mesh
                Debug.LogWarning("Trying to build outline on " + name + ", but it has less than three points", this);
                // The mesh is cleared so that an earlier valid mesh does not stay visible after
                // the outline becomes invalid.
                meshFilter.sharedMesh = null;
                return false;
            }

            VoHelp2D.ShapeToMesh(outline, out var vertices, out var normals, out var triangles, out var uv);

            // Each call builds a new Mesh and assigns it as the shared mesh.
            var mesh = new Mesh();

            mesh.vertices = vertices;
            mesh.normals = normals;
            mesh.triangles = triangles;
            mesh.uv = uv;

            if (colorVertexes)
            {
                // Mesh.colors needs one entry per vertex, so the array length matches
                // vertices.Length.
                var colors = new Color[vertices.Length];
                for (int i = 0; i < vertices.Length; i++)
                {
                    colors[i] = color;
                }

                mesh.colors = colors;
            }

            // Bounds are recalculated after the vertices are set so that culling uses the new
            // shape.
            mesh.RecalculateBounds();


            meshFilter.sharedMesh = mesh;
            meshRenderer.sharedMaterial = material;

            return true;
        }

        public static MeshGenerator CreateGenerator(GameObject gameObject, List<Vector2> path, Material material)
        {
            // An existing generator is reused, which fits DisallowMultipleComponent. Generate's
            // bool result is discarded, so an invalid path returns a generator with its mesh
            // cleared.
            var generator = gameObject.GetComponent<MeshGenerator>();
            if (generator == null)
            {
                generator = gameObject.AddComponent<MeshGenerator>();
            }

            generator.outline = path;
            generator.material = material;
            generator.Generate();

            return generator;
        }
    }
}

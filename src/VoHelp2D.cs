/*
 * Turns a 2D outline into mesh arrays. The outline is a simple polygon (no self-crossing) in
 * either winding; it is cut into triangles by ear clipping. There is one vertex per outline point
 * on the z = 0 plane, every normal points at a camera looking along +z, the triangles are wound
 * clockwise as seen from that camera (Unity's front face), and uv maps the outline's bounds to
 * 0..1.
 */
namespace Galnefen
{
	using System.Collections.Generic;
	using UnityEngine;

	public static class VoHelp2D
	{
		public static void ShapeToMesh(List<Vector2> shape, out Vector3[] vertices, out Vector3[] normals, out int[] triangles, out Vector2[] uv)
		{
			int count = shape.Count;
			vertices = new Vector3[count];
			normals = new Vector3[count];
			uv = new Vector2[count];

			Vector2 min = shape[0];
			Vector2 max = shape[0];
			foreach (var p in shape)
			{
				min = new Vector2(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y));
				max = new Vector2(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y));
			}
			for (int i = 0; i < count; i++)
			{
				vertices[i] = new Vector3(shape[i].x, shape[i].y, 0);
				normals[i] = new Vector3(0, 0, -1);
				uv[i] = new Vector2(VoHelp.Delerp(min.x, max.x, shape[i].x), VoHelp.Delerp(min.y, max.y, shape[i].y));
			}

			// Work on a counter-clockwise ring of indices, so "convex" means a left turn.
			var ring = new List<int>();
			for (int i = 0; i < count; i++)
			{
				ring.Add(i);
			}
			if (SignedArea(shape) < 0)
			{
				ring.Reverse();
			}

			var tris = new List<int>();
			int guard = 0;
			int at = 0;
			while (ring.Count > 3)
			{
				int n = ring.Count;
				int a = ring[(at + n - 1) % n], b = ring[at % n], c = ring[(at + 1) % n];
				// After a full pass without an ear (only degenerate outlines) clip anyway, so it ends.
				if (IsEar(shape, ring, a, b, c) || guard >= n)
				{
					// Stored as a, c, b: clockwise from the camera.
					tris.Add(a); tris.Add(c); tris.Add(b);
					ring.RemoveAt(at % n);
					guard = 0;
				}
				else
				{
					at++;
					guard++;
				}
				at %= ring.Count;
			}
			if (ring.Count == 3)
			{
				tris.Add(ring[0]); tris.Add(ring[2]); tris.Add(ring[1]);
			}
			triangles = tris.ToArray();
		}

		/// <summary>
		/// Positive for counter-clockwise outlines (shoelace formula).
		/// </summary>
		static float SignedArea(List<Vector2> shape)
		{
			float area = 0;
			for (int i = 0; i < shape.Count; i++)
			{
				Vector2 p = shape[i], q = shape[(i + 1) % shape.Count];
				area += p.x * q.y - q.x * p.y;
			}
			return area * 0.5f;
		}

		static float Cross(Vector2 o, Vector2 a, Vector2 b)
		{
			return (a.x - o.x) * (b.y - o.y) - (a.y - o.y) * (b.x - o.x);
		}

		/// <summary>
		/// b is an ear when it turns left and no other remaining point lies in or on triangle abc.
		/// </summary>
		static bool IsEar(List<Vector2> shape, List<int> ring, int a, int b, int c)
		{
			Vector2 pa = shape[a], pb = shape[b], pc = shape[c];
			if (Cross(pa, pb, pc) <= 0)
			{
				return false;
			}
			foreach (int i in ring)
			{
				Vector2 p = shape[i];
				if (p == pa || p == pb || p == pc)
				{
					continue;
				}
				if (Cross(pa, pb, p) >= 0 && Cross(pb, pc, p) >= 0 && Cross(pc, pa, p) >= 0)
				{
					return false;
				}
			}
			return true;
		}
	}
}

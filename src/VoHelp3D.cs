/*
 * Samples positions along 3D polylines and chained cubic Bezier curves, measures Bezier length,
 * and draws paths as gizmo or debug lines. Control point lists are read in groups of four that
 * share endpoints (indices 0-3, 3-6, and so on). GetBezierPath turns a list of control points into
 * a polyline, which the Bezier drawing methods pass to DrawPathGizmos or DrawPathDebug.
 */
namespace Galnefen
{
	using UnityEngine;
	using System.Collections.Generic;
	using Random = UnityEngine.Random;

	public static class VoHelp3D
	{
		/// <summary>
		/// p is a fraction of total path length: for points (0,0,0), (1,0,0), (3,0,0) and p 0.5, remaining
		/// is 1.5, the first segment uses up 1, and the result lies 0.25 along the second segment
		/// at (1.5,0,0). The path needs at least one point, and a p of 1 or more returns the last
		/// point.
		/// </summary>
		public static Vector3 LerpPath( List<Vector3> path, float p ) {
			if (p == 0) return path[0];

			float sum = 0;
			float[] segmentLengths = new float[path.Count-1];
			for (int i = 1; i < path.Count; i++){
				segmentLengths[i-1] = (path[i] - path[i-1]).magnitude;
				sum += segmentLengths[i-1];
			}
			float remaining = sum*p;
			for (int i = 0; i < path.Count-1; i++){
				// Zero-length segments never pass this test and are skipped.
				if (segmentLengths[i] > remaining){
					float fraction = remaining / segmentLengths[i];
					return Vector3.Lerp(path[i], path[i+1], fraction);
				}else{
					remaining -= segmentLengths[i];
				}
			}

			return path[path.Count-1];
		}

		
		public static float GetBezierLength(Vector3[] points) {
			float accum = 0;
			for (int i = 0; i < points.Length; i+=3) {
				//needs at least 4 points to continue
				if (points.Length < i+4) break;
					
				Vector3 diagl = points[i]-points[i+1];
				Vector3 difcl = points[i+2]-points[i+1];
				Vector3 diglc = points[i+3]-points[i+2];
				float lendiagl = diagl.magnitude;
				float lendifcl = difcl.magnitude;
				float lendiglc = diglc.magnitude;
				if (lendiagl > 0) {
					diagl/=lendiagl;
				}
				if (lendifcl > 0) {
					difcl/=lendifcl;
				}
				if (lendiglc > 0) {
					diglc/=lendiglc;
				}	
				Vector3 diglcn = -difcl;
				float cosangl = Mathf.Abs(Vector3.Dot(diagl,difcl)) + Mathf.Abs(Vector3.Dot(diglcn,diglc));
				// A nearly straight control polygon (a sum of absolute cosines above 1.98) or a
				// short one, under 16 to 32 units depending on straightness, is taken as the
				// length. Otherwise the segment is split at its midpoint, and each half is
				// measured recursively.
				if (cosangl > 1.98f || lendiagl+lendifcl+lendiglc < (4-cosangl)*8) {
					accum += lendiagl + lendifcl + lendiglc;
				}else{
					Vector3[] subdiv1 = new Vector3[4];
					Vector3[] subdiv2 = new Vector3[4];
					subdiv1[0] = points[i]; //p0
					subdiv1[1] = (points[i]+points[i+1])*0.5f;
					Vector3 p1p2 = (points[i+1]+points[i+2])*0.5f;
					subdiv1[2] = (subdiv1[1]+p1p2)*0.5f;
					subdiv2[3] = points[i+3]; //p3
					subdiv2[2] = (points[i+2]+points[i+3])*0.5f;
					subdiv2[1] = (subdiv2[2]+p1p2)*0.5f;
					subdiv2[0] = (subdiv2[1]+subdiv1[2])*0.5f; //mid
					subdiv1[3] = subdiv2[0]; //mid
					accum += GetBezierLength(subdiv1)+GetBezierLength(subdiv2);
				}
			}

			return accum;
		}

		//using points represented in 3 dimensions
		public static Vector3 EvalBezier (float p, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3) {
			return new Vector3(VoHelp.EvalBezier(p, p0.x, p1.x, p2.x, p3.x),
								VoHelp.EvalBezier(p, p0.y, p1.y, p2.y, p3.y),
								VoHelp.EvalBezier(p, p0.z, p1.z, p2.z, p3.z));
		}

		//gets the full, traversable path of a bezier curve
		public static List<Vector3> GetBezierPath(List<Vector3> points, int resolution) {
			List<Vector3> vertexBuffer = new List<Vector3>();

			//for every set of 4 in the control points list, evaluate the bezier at t based on the resolution
			for (int j = 0; j < points.Count; j += 3) {
				if (points.Count < j+4) break;

				// Only the first segment adds its t=0 point, since each later segment starts where
				// the previous one ended; 7 control points at resolution 20 give 1 + 20 + 20 = 41
				// vertices.
				if (j == 0) vertexBuffer.Add(EvalBezier(0, points[j], points[j+1], points[j+2], points[j+3]));

				for (float i = 1; i <= resolution; i++) {
					float t = i /resolution;
					vertexBuffer.Add(EvalBezier(t, points[j], points[j+1], points[j+2], points[j+3]));
				}
			}

			return vertexBuffer;
		}

		public static void DrawBezierGizmos(List<Vector3> points, bool looped = false, int resolution = 20)
		{
			DrawPathGizmos(GetBezierPath(points, resolution), looped);
		}

		public static void DrawBezierDebug(List<Vector3> points, Color color, float duration = 0, bool looped = false, int resolution = 20)
		{
			DrawPathDebug(GetBezierPath(points, resolution), color, duration, looped);
		}

		public static void DrawPathGizmos(List<Vector3> path, bool looped = true)
		{
			// Looped mode draws one more segment, whose end index path.Count goes through
			// VoHelp.WrapCount.
			int count = looped ? path.Count : path.Count-1;
			for (int i = 0; i < count; i++)
			{
				Gizmos.DrawLine(path[i], path[VoHelp.WrapCount(i+1, path.Count)]);
			}
		}

		public static void DrawPathDebug( List<Vector3> path, Color color, float duration = 0, bool looped = true)
		{
			int count = looped ? path.Count : path.Count-1;
			for (int i = 0; i < count; i++)
			{
				Debug.DrawLine(path[i], path[VoHelp.WrapCount(i+1, path.Count)], color, duration);
			}
		}
	}
}

/*
 * Small math and text helpers shared by the views: unclamped lerps and their inverse, a colour
 * with a new alpha, repeated smoothstep easing, one axis of a cubic Bezier, index wrapping, and
 * number formatting with fixed decimals or thousands separators.
 */
namespace Galnefen
{
	using System.Globalization;
	using UnityEngine;

	public static class VoHelp
	{
		/// <summary>
		/// Unclamped, so curve values past 0..1 overshoot: FreeLerp(0, 10, 1.2) is 12.
		/// </summary>
		public static float FreeLerp(float a, float b, float t)
		{
			return a + (b - a) * t;
		}

		public static Vector3 FreeLerp(Vector3 a, Vector3 b, float t)
		{
			return a + (b - a) * t;
		}

		/// <summary>
		/// Unclamped inverse of FreeLerp: Delerp(720, 2160, 1440) is 0.5. Equal ends give 0.
		/// </summary>
		public static float Delerp(float min, float max, float value)
		{
			if (max == min)
			{
				return 0;
			}
			return (value - min) / (max - min);
		}

		public static Color Alpha(Color color, float alpha)
		{
			color.a = alpha;
			return color;
		}

		/// <summary>
		/// Applies smoothstep (3t² - 2t³) the given number of times, so each pass eases the start and
		/// end more. 0, 0.5 and 1 stay where they are.
		/// </summary>
		public static float Smooth(float t, int passes)
		{
			for (int i = 0; i < passes; i++)
			{
				t = t * t * (3f - 2f * t);
			}
			return t;
		}

		/// <summary>
		/// One axis of a cubic Bezier at t, from start p0 through controls p1 and p2 to end p3.
		/// </summary>
		public static float EvalBezier(float t, float p0, float p1, float p2, float p3)
		{
			float u = 1f - t;
			return u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3;
		}

		/// <summary>
		/// Wraps any index, negative ones too, into 0..count-1: WrapCount(5, 5) is 0 and
		/// WrapCount(-1, 5) is 4.
		/// </summary>
		public static int WrapCount(int i, int count)
		{
			return ((i % count) + count) % count;
		}

		/// <summary>
		/// Always shows exactly that many decimals, with a dot: ShowDecimals(0.5f, 2) is "0.50".
		/// </summary>
		public static string ShowDecimals(float value, int decimals)
		{
			return value.ToString("F" + Mathf.Max(decimals, 0), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// AddCommas(1234567) is "1,234,567".
		/// </summary>
		public static string AddCommas(int value)
		{
			return value.ToString("N0", CultureInfo.InvariantCulture);
		}
	}
}

/*
 * Lets Vector2 positions act as Dictionary keys by treating any two that round to the same scaled
 * integer pair as equal. The == and != operators and both Equals paths compare GetHashCode
 * results, and the static GetHashCode lets a bare Vector2 be hashed the same way for lookups.
 */
namespace Galnefen
{
	using UnityEngine;
	using System;

	//This struct overrides various functions and operators so that Vector2's with 2 ints or floats that are close enough to be considered the same
	// are able to be added to a Dictionary and can be looked up without creating multiple elements in the Dictionary
	public struct HashVector 
	{
		public Vector2 vector;	

		public float hashScale;

		public HashVector(float hashScale = 1)
		{
			this.vector = Vector2.zero;
			this.hashScale = hashScale;
		}

		public HashVector(Vector2 vector, float hashScale = 1)
		{
			this.vector = vector;
			this.hashScale = hashScale;
		}

		public override string ToString()
		{
			return string.Format("({0}, {1} / {2})", Mathf.RoundToInt(vector.x), Mathf.RoundToInt(vector.y), GetHashCode());
		}

		public static bool operator == (HashVector a, HashVector b)
		{
			return a.GetHashCode() == b.GetHashCode();
		}

		public static bool operator != (HashVector a, HashVector b)
		{
			return a.GetHashCode() != b.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (obj == null) return false;

			if (obj is HashVector)
			{
				HashVector comparee = (HashVector) obj;
				return GetHashCode() == comparee.GetHashCode();
			}
			else if (obj is Vector2)
			{
				// A raw Vector2 is hashed with this instance's hashScale.
				return GetHashCode() == GetHashCode((Vector2)obj, hashScale);
			}
			return false;
		}

		public override int GetHashCode()
		{
			return GetHashCode(vector, hashScale);
		}

		public static int GetHashCode(Vector2 position, float hashScale = 1) 
		{
			// Each axis is scaled by 1000 and hashScale, rounded, then offset by 1073741823; with
			// scale 1, (0.0004, 0) and (0, 0) give the same pair.
			return Tuple.Create(Mathf.RoundToInt((position.x * 1000) * hashScale) + 1073741823, Mathf.RoundToInt((position.y * 1000) * hashScale) + 1073741823).GetHashCode();
		}
	}
}

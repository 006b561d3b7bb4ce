/*
 * Exposes the build version from a BuildData asset loaded from Resources. If the asset is missing,
 * a new instance with a fallback label is returned.
 */
using UnityEngine;

namespace Galnefen
{
	public class BuildData : ScriptableObject
	{
		public static BuildData I
		{
			get
			{
				// Loads the asset on every access rather than caching it.
				BuildData d = Resources.Load<BuildData>("BuildData");
				if (d == null)
				{
					d = CreateInstance<BuildData>();
					if (Application.isEditor)
					{
						d.buildVersion = "Running-In-Editor";
					}
					else
					{
						d.buildVersion = "Failed-To-Load-Version";
					}
				}
				return d;
			}
		}

		public string buildVersion = "No-Assigned-Version";
	}
}

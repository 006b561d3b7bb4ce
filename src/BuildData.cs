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
				BuildData data = Resources.Load<BuildData>("BuildData");
				if (data == null)
				{
					data = CreateInstance<BuildData>();
					if (Application.isEditor)
					{
						data.buildVersion = "Running-In-Editor";
					}
					else
					{
						data.buildVersion = "Failed-To-Load-Version";
					}
				}
				return data;
			}
		}

		public string buildVersion = "No-Assigned-Version";
	}
}

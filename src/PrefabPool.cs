/*
 * Keeps copies of one prefab as children of this object for reuse. Spawn hands out an inactive
 * copy, or makes a new one when all are in use, activates it and moves it to the end of the
 * children so that layout order follows spawn order. DespawnAll deactivates every copy, which
 * makes them all free again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Galnefen
{
	public class PrefabPool : MonoBehaviour
	{
		public GameObject prefab;

		private List<GameObject> instances = new List<GameObject>();

		public T Spawn<T>() where T : Component
		{
			// Copies destroyed from outside drop out with Unity's null rule.
			instances.RemoveAll(i => i == null);
			GameObject instance = instances.Find(i => !i.activeSelf);
			if (instance == null)
			{
				instance = Instantiate(prefab, transform);
				instances.Add(instance);
			}
			instance.transform.SetAsLastSibling();
			instance.SetActive(true);
			return instance.GetComponent<T>();
		}

		public void DespawnAll()
		{
			foreach (var instance in instances)
			{
				if (instance != null)
				{
					instance.SetActive(false);
				}
			}
		}
	}
}

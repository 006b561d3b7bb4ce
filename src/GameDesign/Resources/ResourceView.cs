/*
 * Base for components that show a Resource; Flash defaults to nothing and DisplayUnknown to a
 * warning.
 */
namespace Galnefen.GameDesign.Resources
{
	using UnityEngine;

	public abstract class ResourceView : MonoBehaviour
	{
		public abstract void SetResource(Resource resource);
		public abstract void ClearResource();

		public virtual void Flash() { return; }
		public virtual void DisplayUnknown() { Debug.LogWarning("DisplayUnknown() is unimplemented."); return; }
	}
}

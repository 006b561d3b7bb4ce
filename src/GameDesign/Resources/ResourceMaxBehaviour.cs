/*
 * How a Resource's amount follows a change of its max: left alone (only clamped), filled to the
 * new max, or moved by the same difference as the max.
 */
namespace Galnefen.GameDesign.Resources
{
	public enum ResourceMaxBehaviour
	{
		NoChange,
		FillToMax,
		GainDifference,
	}
}

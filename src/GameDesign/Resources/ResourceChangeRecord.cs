/*
 * Describes one change to a Resource's amount: the start, the clamped result and the change, plus
 * flags for reaching or pressing against zero and max.
 */
namespace Galnefen.GameDesign.Resources
{
	// Record created when a resource's amount changes
	public class ResourceChangeRecord
	{
		public Resource resource;
		public int startAmount;
		public int resultAmount;
		public int changeAmount;

		/// <summary>
		/// These use the unclamped start plus change: from 8 with +5 and max 10, the sum 13 pushes
		/// max while the result clamps to 10.
		/// </summary>
		public bool didPushMax => resource.hasMax && startAmount + changeAmount > resource.max;
		public bool didPushZero => startAmount + changeAmount < 0;

		public bool didBecomeZero => resultAmount == 0;
		public bool didBecomeMax => resource.hasMax && resultAmount == resource.max;
		
		public ResourceChangeRecord(Resource resource, int startAmount)
		{
			this.resource = resource;
			this.startAmount = startAmount;
			this.resultAmount = startAmount;
		}

		public ResourceChangeRecord(Resource resource, int startAmount, int changeAmount)
		{
			this.resource = resource;
			this.startAmount = startAmount;
			this.changeAmount = changeAmount;

			resultAmount = startAmount + changeAmount;
			ClampResultAmount();
		}

		public void CalculateChangeAmount()
		{
			ClampResultAmount();

			// SetAmount calls this after setting resultAmount, so here changeAmount is the clamped
			// difference.
			changeAmount = resultAmount - startAmount;
		}

		void ClampResultAmount()
		{
			if (resource.hasMax && !resource.canGoPastMax && resultAmount > resource.max)
			{
				resultAmount = resource.max;
			}

			if (!resource.canGoNegative && resultAmount < 0)
			{
				resultAmount = 0;
			}
		}
	}
}

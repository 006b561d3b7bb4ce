/*
 * Defines the base class for save data and the metadata every save carries, which VoSaveSystem
 * fills in and uses to name, match and track saves.
 */
namespace Galnefen.SaveSystem
{
	// Inherit from this to create custom save files
	[System.Serializable]
	public abstract class VoSave
	{
		public VoSaveMetadata metadata;

		/// <summary>
		/// Every derived save runs this base constructor, so a freshly constructed save never has
		/// null metadata.
		/// </summary>
		public VoSave()
		{
			metadata = new VoSaveMetadata();
		}
	}

	[System.Serializable]
	public class VoSaveMetadata
	{
		// Unique save ID of this save (also the file name)
		public string saveId;

		// Random UUID for this save's lineage, based on the first save ever created
		public string lineageId;

		// Random UUID which is re-randomized every time the save is modified - this can be used
		// to check if the save is different than a known prior, like for efficient upload
		public string overwriteId;

		// How many total times this save has been modified, starting at 0 with the creation of
		// the save, plus the number of times this save has been overwritten + 1
		public int saveCount;

		// Timestamp (DateTime ticks) which is updated every time the save is modified
		public long date;

		// Optional name associated with a save - the only user-configurable metadata field, if
		// the implementing project wants to expose that. Not a unique ID.
		public string name;
	}
}

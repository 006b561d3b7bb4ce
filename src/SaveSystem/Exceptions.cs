/*
 * Defines the three exception types the save system throws, each with the usual empty, message,
 * and message-plus-inner constructors.
 */
namespace Galnefen.SaveSystem
{
	using System;

	// This is thrown when a user is trying to get a save that exists syntactically and semantically,
	// but doesn't exist, so it can't be retrieved
	public class SaveDoesNotExistException : Exception
	{
		/// <summary>
		/// VoSaveSystem.GetLocalSave throws this when the file or its folder is missing; the bulk
		/// and name lookups catch it and log a warning.
		/// </summary>
		public SaveDoesNotExistException() { }
		public SaveDoesNotExistException(string message) : base(message) { }
		public SaveDoesNotExistException(string message, System.Exception inner) : base(message, inner) { }
	}

	// Example: null is passed in as an ID to a save function. This is always bad (not nullable).
	public class InvalidSaveIdException : Exception
	{
		/// <summary>
		/// Thrown by GetLocalSave for a null ID and by PersistSaveLocally when saveId is still
		/// null.
		/// </summary>
		public InvalidSaveIdException() { }
		public InvalidSaveIdException(string message) : base(message) { }
		public InvalidSaveIdException(string message, System.Exception inner) : base(message, inner) { }
	}

	// Corresponds with parsing errors while loading or uploading, when the system tried to parse
	// save data into a save object and couldn't - this means the data is bad and either needs to be
	// corrected or disposed of
	public class MalformattedSaveException : Exception
	{
		public MalformattedSaveException() { }
		public MalformattedSaveException(string message) : base(message) { }
		public MalformattedSaveException(string message, System.Exception inner) : base(message, inner) { }
	}
}

/*
 * Stores saves as JSON files, named after each saveId, under Application.persistentDataPath/Saves,
 * and reads them back by ID or by name. A new or changed save goes through UpdateSaveMetadata,
 * which issues a fresh saveId with the sanitized name appended. PersistSaveLocally then writes it,
 * and persisting without an ID throws. Name lookup lists the folder's file names, loads only those
 * whose ID ends in the sanitized name, and checks the stored name exactly. Read failures become
 * the save-system exceptions, and the bulk readers log and skip bad files.
 */
namespace Galnefen.SaveSystem
{
	using System;
	using System.IO;
	using System.Threading.Tasks;
	using System.Collections.Generic;
	using System.Text.RegularExpressions;
	using UnityEngine;
	using Unity.Serialization.Json;

	public static class VoSaveSystem
	{
		#region Filesystem Wrapper Functions
		/// <summary>
		/// All saves live directly in this one folder, and GetAllLocalSaveIds treats every file in
		/// it as a save.
		/// </summary>
		private static readonly string unityLocalSaveFolderPath = Application.persistentDataPath + "/Saves";
		private static readonly Regex whitespaceRegex = new Regex("\\s+");
		private static readonly Regex alphanumericAndHyphensRegex = new Regex("[^A-Za-z0-9-]");

		// Wrap file API to prepare for async filesystems
		private static async Task<bool> DoesFileExist(string filePath)
		{
			// This wrapper and the others below await nothing, so each runs synchronously and
			// returns a finished Task. Exceptions from File, Directory or the streams are carried
			// in that Task and rethrown where it is awaited.
			return File.Exists(filePath);
		}

		private static async Task<string> ReadFile(string filePath)
		{
			// A missing file or folder raises FileNotFoundException or DirectoryNotFoundException
			// here, which GetLocalSave maps to SaveDoesNotExistException.
			using (StreamReader reader = new StreamReader(filePath))
			{
				return reader.ReadToEnd();
			}
		}

		private static async Task SaveFile(string filePath, string fileContents)
		{
			// StreamWriter on a path replaces any existing file, which is how PersistSaveLocally
			// overwrites; WriteLine adds a trailing line break after the JSON.
			using (StreamWriter writer = new StreamWriter(filePath))
			{
				writer.WriteLine(fileContents);
			}
		}

		private static async Task DeleteFile(string filePath)
		{
			File.Delete(filePath);
		}

		private static async Task<bool> DoesDirectoryExist(string path)
		{
			return Directory.Exists(path);
		}

		private static async Task CreateDirectory(string path)
		{
			Directory.CreateDirectory(path);
		}

		private static async Task<string[]> GetAllFilePathsInDirectory(string path)
		{
			return Directory.GetFiles(path);
		}

		private static async Task DeleteDirectory(string path, bool recursive = false)
		{
			Directory.Delete(path, recursive);
		}
		#endregion // Filesystem Wrapper Functions

		#region Core API
		public static async Task<bool> DoesLocalSaveExist(string saveId)
		{
			return await DoesFileExist(GetLocalSaveFilePath(saveId));
		}

		public static async Task<bool> DoesLocalSaveExist<T>(T save) where T : VoSave, new()
		{
			return await DoesLocalSaveExist(save.metadata.saveId);
		}

		/// <summary>
		/// Retrieve a save from the local filesystem associated with the given ID.
		/// If no save with the given ID exists, a SaveDoesNotExistException is thrown.
		/// </summary>
		/// <param name="saveId">Unique ID of the save being retrieved.</param>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		public static async Task<T> GetLocalSave<T>(string saveId) where T : VoSave, new()
		{
			// Checked first because GetLocalSaveFilePath would otherwise map null to the
			// no-save-id file.
			if (saveId == null)
			{
				throw new InvalidSaveIdException("null is not a valid save id");
			}

			string filePath = GetLocalSaveFilePath(saveId);

			// Parse failures reported as ArgumentException or MissingMethodException become
			// MalformattedSaveException. Other exceptions, such as UnauthorizedAccessException,
			// pass through to the caller.
			try
			{
				T save = JsonSerialization.FromJson<T>(await ReadFile(filePath));

				// Parsing may fail without throwing, test for that
				if (save == null)
				{
					throw new MalformattedSaveException($"Could not parse save \"{filePath}\"; it may contain invalid JSON or may not match the save object's format");
				}

				return save;
			}
			catch (ArgumentException)
			{
				throw new MalformattedSaveException($"Could not parse save \"{filePath}\"; it may contain invalid JSON or may not match the save object's format");
			}
			catch (MissingMethodException)
			{
				throw new MalformattedSaveException($"Could not parse save \"{filePath}\"; it may contain invalid JSON or may not match the save object's format");
			}
			catch (DirectoryNotFoundException)
			{
				throw new SaveDoesNotExistException($"Could not find save directory along path to save \"{filePath}\"");
			}
			catch (FileNotFoundException)
			{
				throw new SaveDoesNotExistException($"Could not find save \"{filePath}\"");
			}
		}

		public static async Task<T> GetLocalSave<T>(T save) where T : VoSave, new()
		{
			return await GetLocalSave<T>(save.metadata.saveId);
		}

		public static async Task<List<T>> GetAllLocalSaves<T>() where T : VoSave, new()
		{
			List<T> saves = new List<T>();

			// A missing folder gives an empty list. A file without a .json extension still yields
			// an ID, but reloading that ID looks for a .json file, so the save is logged as
			// missing.
			foreach (string saveId in await GetAllLocalSaveIds())
			{
				try
				{
					T save = await GetLocalSave<T>(saveId);
					saves.Add(save);
				}
				catch (MalformattedSaveException e)
				{
					Debug.LogWarning(e.Message);
				}
				catch (SaveDoesNotExistException e)
				{
					Debug.LogWarning(e.Message);
				}
				catch (UnauthorizedAccessException e)
				{
					Debug.LogWarning(e.Message);
				}
			}

			return saves;
		}

		public static async Task<bool> DoesLocalSaveExistWithName<T>(string saveName) where T : VoSave, new()
		{
			return await GetLocalSaveWithName<T>(saveName) != null;
		}

		public static async Task<bool> DoesLocalSaveExistWithName<T>(T save) where T : VoSave ,new()
		{
			return await GetLocalSaveWithName<T>(save) != null;
		}

		public static async Task<T> GetLocalSaveWithName<T>(string saveName) where T : VoSave, new()
		{
			// A null name matches nothing instead of throwing.
			if (saveName == null)
			{
				return null;
			}

			// For example, "My Save!" sanitizes to "my-save", so only IDs ending in that text are
			// loaded. An empty sanitized name matches every ID, so every save is loaded and
			// checked.
			string sanitizedName = GetSanitizedSaveName(saveName);

			foreach (string saveId in await GetAllLocalSaveIds())
			{
				// We can exploit this convention that the name is appended to the saveId to exclude
				// several candidate local saves from needing to be loaded and checked
				if (saveId.EndsWith(sanitizedName))
				{
					try
					{
						T save = await GetLocalSave<T>(saveId);

						// The exact, unsanitized name is compared because different names can
						// sanitize alike, such as "My Save" and "my save"; the first match found
						// is returned.
						if (save.metadata.name == saveName)
						{
							return save;
						}
					}
					catch (MalformattedSaveException e)
					{
						Debug.LogWarning(e.Message);
					}
					catch (SaveDoesNotExistException e)
					{
						Debug.LogWarning(e.Message);
					}
					catch (UnauthorizedAccessException e)
					{
						Debug.LogWarning(e.Message);
					}
				}
			}

			return null;
		}

		public static async Task<T> GetLocalSaveWithName<T>(T save) where T : VoSave, new()
		{
			return await GetLocalSaveWithName<T>(save.metadata.name);
		}

		/// <summary>
		/// Delete the local file associated with the provided save ID.
		/// </summary>
		/// <param name="saveId">Unique ID of the save file being deleted.</param>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		public static async Task DeleteLocalSave<T>(string saveId) where T : VoSave, new()
		{
			string filePath = GetLocalSaveFilePath(saveId);

			try
			{
				// File.Delete does not throw for a missing file, so only a missing folder needs
				// catching; other errors propagate.
				await DeleteFile(filePath);
			}
			catch (DirectoryNotFoundException)
			{
				// It's fine if this save has already been deleted
			}
		}

		public static async Task DeleteLocalSave<T>(T save) where T : VoSave, new()
		{
			await DeleteLocalSave<T>(save.metadata.saveId);
		}

		/// <summary>
		/// Update a save's metadata timestamps. Needs to be run basically anytime the save is modified
		/// and persisted, so previous save instances don't incorrectly claim to match this save object.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		public static void UpdateSaveMetadata<T>(T save, T saveToOverwrite = null) where T : VoSave, new()
		{
			// Every call issues a new saveId, so persisting afterwards writes a new file, and the
			// file under the previous ID stays until DeleteLocalSave removes it.
			save.metadata.date = DateTime.Now.Ticks;
			save.metadata.saveId = GenerateGuid();

			// Re-create the saveId if there's a name associated, for future save retrieval
			if (save.metadata.name != null)
			{
				// This could be better than a string.Replace in hot loops
				string sanitizedName = GetSanitizedSaveName(save.metadata.name);

				// Empty sanitized name may be bad news, but possible (whitespace name or all non-alphanumeric)
				if (sanitizedName.Length > 0)
				{
					// The ID becomes the GUID's 32 hex digits, a hyphen and the sanitized name,
					// such as a GUID followed by -my-save, which GetLocalSaveWithName relies on.
					save.metadata.saveId += "-" + sanitizedName;
				}
			}

			if (saveToOverwrite != null)
			{
				// Propogate lineages through overwriting, regardless of the existing lineageId at save time
				save.metadata.lineageId = saveToOverwrite.metadata.lineageId;
				save.metadata.overwriteId = GenerateGuid();
				// Taking the larger count keeps this save ahead of the one it replaces: a save at
				// 2 overwriting one at 5 becomes 6.
				save.metadata.saveCount = Mathf.Max(save.metadata.saveCount, saveToOverwrite.metadata.saveCount) + 1;
			}
			else
			{
				save.metadata.overwriteId = GenerateGuid();
				// Without an overwrite target the count goes up by one, so a fresh save's first
				// update gives 1.
				save.metadata.saveCount += 1;
			}

			if (save.metadata.overwriteId == null)
			{
				save.metadata.overwriteId = GenerateGuid();
			}

			if (save.metadata.lineageId == null)
			{
				// A save's first update, or an overwrite of a save with no lineage, starts a new
				// lineage here.
				save.metadata.lineageId = GenerateGuid();
			}
		}

		/// <summary>
		/// Persist a save to the local filesystem using its saveId as the file name. If a save
		/// already exists with this ID, it is overwritten.
		/// </summary>
		/// <param name="save"></param>
		/// <typeparam name="T"></typeparam>
		public static async Task PersistSaveLocally<T>(T save) where T : VoSave, new()
		{
			if (save.metadata.saveId == null)
			{
				throw new InvalidSaveIdException("null is not a valid save id; make sure to call UpdateSaveMetadata on new saves first");
			}

			string filePath = GetLocalSaveFilePath(save);
			string directoryPath = Path.GetDirectoryName(filePath);

			// Create the save directory if this is our first save
			if (!await DoesDirectoryExist(directoryPath))
			{
				await CreateDirectory(directoryPath);
			}
			string json = JsonSerialization.ToJson(save);
			await SaveFile(filePath, json);
		}

		#endregion // Core API

		private static async Task<List<string>> GetAllLocalSaveIds()
		{
			try
			{
				List<string> saveIds = new List<string>();

				string[] filePaths = await GetAllFilePathsInDirectory(unityLocalSaveFolderPath);

				foreach (string filePath in filePaths)
				{
					saveIds.Add(GetSaveIdFromFilePath(filePath));
				}

				return saveIds;
			}
			catch (DirectoryNotFoundException)
			{
				// A missing Saves folder means nothing has been persisted yet, which is reported
				// as an empty list rather than an error.
				return new List<string>();
			}
		}

		private static string GetLocalSaveFilePath(string saveId)
		{
			// A null ID maps to the file no-save-id.json instead of throwing.
			return $"{unityLocalSaveFolderPath}/{saveId ?? "no-save-id"}.json";
		}

		private static string GetLocalSaveFilePath<T>(T save) where T : VoSave, new()
		{
			return GetLocalSaveFilePath(save.metadata.saveId);
		}

		private static string GetSaveIdFromFilePath(string filePath)
		{
			// Strips folder and extension, the reverse of GetLocalSaveFilePath.
			return Path.GetFileNameWithoutExtension(filePath);
		}

		private static string GetSanitizedSaveName(string saveName)
		{
			// Make this all lower case, remove whitespace, replace it with hyphens,
			// then remove any non-[0-9A-Za-z-] characters, then remove leading and
			// trailing hyphens
			string hyphenated = whitespaceRegex.Replace(saveName.Trim(), "-");
			// Trace for "  Hi There!! ": trimmed and hyphenated to "Hi-There!!", stripped to
			// "Hi-There", then lowered to "hi-there". Cutting to 32 characters happens before the
			// hyphen trim, so the result can be shorter than 32.
			string sanitized = alphanumericAndHyphensRegex.Replace(hyphenated, "");

			if (sanitized.Length > 32)
			{
				sanitized = sanitized.Substring(0, 32);
			}

			sanitized = sanitized.Trim(new[] { '-' });

			return sanitized.ToLower();
		}

		private static string GenerateGuid()
		{
			return Guid.NewGuid().ToString("N");
		}
	}
}

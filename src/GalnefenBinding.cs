/*
 * Platform fallback for native calls: every action method only logs a warning that it is not
 * implemented. The queries return fixed answers: false for music playing, true for camera
 * permission and no locale data.
 */
using UnityEngine;

namespace Galnefen
{
	/// <summary>
	/// GalnefenBinding.cs abstracts over native methods for CPP to C# binding.
	/// We define the methods here and then GalnefenBinding_*.cs in folders by platform
	/// and use the FileFilters to determine at build time which iterations of
	/// GalnefenBinding.cs to use based on what platform we are targeting.
	///
	/// NOTE: If you modify any of the methods on this class you have to modify your
	/// platform folders as well!
	/// </summary>
	public class GalnefenBinding
	{
		public static void OpenAffiliate(string url)
		{
			Debug.LogWarning("OpenAffiliate is not implemented on this platform.");
		}
		
		public static bool IsMusicPlaying()
		{
			return false;
		}

		public static void LeaveReview()
		{
			Debug.LogWarning("LeaveReview is not implemented on this platform.");
		}

		public static void StartRecording()
		{
			Debug.LogWarning("StartRecording is not implemented on this platform.");
		}

		public static void StopRecording(Rect buttonRect)
		{
			Debug.LogWarning("StopRecording is not implemented on this platform.");
		}

		public static void SetStatusBar(int state)
		{
			Debug.LogWarning("SetStatusBar is not implemented on this platform.");
		}

		public static void ShowShareSheet(string text, string imagePath, float x, float y)
		{
			Debug.LogWarning("ShowShareSheet is not implemented on this platform.");
		}
		


		/// <summary>
		/// Returning true lets callers proceed as if permission were granted wherever no native
		/// check exists.
		/// </summary>
		public static bool HasCameraPermission()
		{
			return true;
		}
		
		public static string GetCurrentLocaleData()
		{
			return string.Empty;
		}
	}
}

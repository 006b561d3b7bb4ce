/*
 * Formats key with args through string.Format; nothing is awaited, so it completes synchronously.
 */
namespace Galnefen.Localization
{
	using UnityEngine;
	using System.Threading.Tasks;

	public static class Localizer
	{
		public static async Task<string> GetString(string key, params object[] args)
		{
			return string.Format(key, args);
		}
	}
}

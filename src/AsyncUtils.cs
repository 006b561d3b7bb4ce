/*
 * Awaitable delays for Unity code that throw AsyncHaltedException when play mode stops or an
 * optional context behaviour is disabled. HandleException swallows only that exception and logs
 * everything else.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Galnefen
{
	public static class AsyncUtils
	{
		public static async Task WaitForSeconds(float seconds, MonoBehaviour context = null)
		{
			// Task.Delay counts real time, so this ignores Time.timeScale.
			await Task.Delay(TimeSpan.FromSeconds(seconds));
			if (!Application.isPlaying)
			{
				throw new AsyncHaltedException();
			}
			if (context != null && !context.isActiveAndEnabled)
			{
				throw new AsyncHaltedException();
			}
		}

		/// <summary>
		/// Checks the condition before the first wait, so a condition that is already true returns
		/// at once.
		/// </summary>
		public static async Task WaitUntil(Func<bool> condition, MonoBehaviour context = null)
		{
			while (!condition())
			{
				await WaitOneFrame();
			}
		}

		public static async Task WaitOneFrame(MonoBehaviour context = null)
		{
			// Task.Yield resumes the rest of the method later through the captured context, after
			// which play state is checked again.
			await Task.Yield();
			if (!Application.isPlaying)
			{
				throw new AsyncHaltedException();
			}
			if (context != null && !context.isActiveAndEnabled)
			{
				throw new AsyncHaltedException();
			}
		}

		/// <summary>
		/// Halt exceptions end the task quietly; every other exception is logged.
		/// </summary>
		public static void HandleException(this Exception e)
		{
			if (e is AsyncHaltedException)
			{
				return;
			}
			Debug.LogError(e);
		}
	}

	public class AsyncHaltedException : Exception
	{

	}
}

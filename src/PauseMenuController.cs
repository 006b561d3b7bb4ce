/*
 * Runs one pause session at a time and reports how it ended. ResolvePause marks the menu active,
 * can freeze Time.timeScale, opens the view and polls until Resume, GotoMainMenu or Quit sets
 * unpauseRequest, then closes and returns that request. The static isActive flag blocks a second
 * pause and gates every button handler. GotoMainMenu and Quit set the Quit request, then wait
 * until ResolvePause clears isActive before loading the scene or quitting. isSubmenuOpen mutes
 * this controller's input while the settings menu or the unsaved-progress alert is showing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Galnefen.AssetManagement;

namespace Galnefen
{
	public class PauseMenuController : AddressableMonoBehaviour
	{

		public enum UnpauseType
		{
			None,
			Resumed,
			Quit
		}

        /// <summary>
        /// Static, so it is shared by every instance; ResolvePause refuses to start while it is
        /// true.
        /// </summary>
        public static bool isActive { get; private set; } = false;

		public PauseMenuView view;
		
		/// <summary>
		/// When true, the game freezes while paused and eases back to its earlier time scale on
		/// resume.
		/// </summary>
		public bool setTimeScaleToZero = true;
		
		[ShowIfBool("setTimeScaleToZero")]
		public float resumeTimeScaleLerpTime = 0.1f;

		public string mainMenuScene = "2_MainMenu";

		[Header("Strings")]
		public string unsavedAlertHeader = "Unsaved Progress";
		public string unsavedAlertContent = "Any unsaved progress will be lost! Are you sure you want to quit?";
		public string unsavedAlertYes = "Yes";
		public string unsavedAlertNo = "Cancel";

		/// <summary>
		/// Written once per session by the first handler that passes its guard; ResolvePause polls
		/// it to know when and how to finish.
		/// </summary>
		UnpauseType unpauseRequest = UnpauseType.None;
		/// <summary>
		/// Set while a child menu owns input, so Update ignores the menu and cancel actions.
		/// </summary>
		bool isSubmenuOpen = false;

		public bool hasUnsavedChanges { get; set; } = false;

		private void OnEnable()
		{
			view.onClickResume += Resume;
			view.onClickSettings += OpenSettings;
			view.onClickMenu += GotoMainMenu;
			view.onClickQuit += Quit;
		}

		private void OnDisable()
		{
			view.onClickResume -= Resume;
			view.onClickSettings -= OpenSettings;
			view.onClickMenu -= GotoMainMenu;
			view.onClickQuit -= Quit;

            isActive = false;
		}

		/// <summary>
		/// Reads resume input only while the view is open and no child menu is up.
		/// </summary>
		private void Update()
		{
			if (!view.isOpen)
			{
				return;
			}

			if (isSubmenuOpen)
			{
				return;
			}

			if (!string.IsNullOrEmpty(view.menuAction) && GalnefenInput.I.IsActionTriggered(view.menuAction))
			{
				Resume();
			}

			// This 'Cancel' refers to the common 'Cancel' action/axis of: B/Esc
			if (!ToggleButtonGroup.IsAnythingFocused() && Time.frameCount > view.openedOnFrame && GalnefenInput.I.IsCancelButtonDown(view.buttonGroup.navScheme, 0))
			{
				Resume();
			}
		}

		/// <summary>
		/// Awaits until a handler sets unpauseRequest and returns it. A second call while active
		/// logs an error and returns None without touching time.
		/// </summary>
		public async System.Threading.Tasks.Task<UnpauseType> ResolvePause(bool hasUnsavedChanges = true)
		{
			if (isActive)
			{
				Debug.LogError("Trying to pause, but the pause menu is already active");
				return UnpauseType.None;
			}

            isActive = true;
			unpauseRequest = UnpauseType.None;
			this.hasUnsavedChanges = hasUnsavedChanges;

			// The time scale in force before pausing, for example 1, is what the resume lerp eases
			// back to.
			float saveTimeScale = Time.timeScale;
			if (setTimeScaleToZero)
			{
				Time.timeScale = 0;
			}

			try
			{
				await view.Open();

				// Polls once per frame; with the time scale at zero this still advances because it
				// waits on frames, not scaled time.
				await AsyncUtils.WaitUntil(() => unpauseRequest != UnpauseType.None, this);

				switch (unpauseRequest)
				{
					case UnpauseType.Resumed:
						if (setTimeScaleToZero)
						{
							// Closing and easing the time scale run concurrently, and isActive is
							// cleared only after both finish.
							await System.Threading.Tasks.Task.WhenAll(view.Close(), LerpTimescale(saveTimeScale));
						}
						else
						{
							await view.Close();
						}
						isActive = false;
						break;
					case UnpauseType.Quit:
						isActive = false;
						// Quitting forces normal speed rather than easing, so the next scene does
						// not start frozen.
						Time.timeScale = 1;
						view.Close();
						break;
				}
			}
			catch (System.Exception e)
			{
				AsyncUtils.HandleException(e);
			}
			// Also reached when an exception is caught, returning whatever request was set at that
			// point.
			return unpauseRequest;
		}

		public void Resume()
		{
			// The first request wins; later clicks during the same session are ignored.
			if (!isActive || unpauseRequest != UnpauseType.None)
			{
				return;
			}

			unpauseRequest = UnpauseType.Resumed;
		}

		public async void OpenSettings()
		{
			// Blocks pause-menu input until the settings menu resolves.
			isSubmenuOpen = true;
			var menu = await GalnefenToolbox.I.GetSettingsMenu();
			await menu.Resolve();
			isSubmenuOpen = false;
		}

		public async void GotoMainMenu()
		{
            if (!isActive || unpauseRequest != UnpauseType.None)
            {
                return;
            }

            try
            {
                if (await PromptDiscardUnsavedChanges())
                {
                    unpauseRequest = UnpauseType.Quit;
                    // Waits for ResolvePause to finish closing and clear isActive before the scene
                    // is replaced.
                    await AsyncUtils.WaitUntil(() => !isActive, this);
                    SceneManager.LoadScene(mainMenuScene);
                }
            }
            catch (System.Exception e)
            {
                AsyncUtils.HandleException(e);
            }
        }

		public async void Quit()
		{
            if (!isActive || unpauseRequest != UnpauseType.None)
            {
                return;
            }

            try
            {
                if (await PromptDiscardUnsavedChanges())
                {
                    unpauseRequest = UnpauseType.Quit;
                    await AsyncUtils.WaitUntil(() => !isActive, this);
                    GalnefenToolbox.I.platform.Quit();
                }
            }
            catch (System.Exception e)
            {
                AsyncUtils.HandleException(e);
            }
        }

		/// <summary>
		/// Returns true at once when nothing is unsaved; otherwise returns the player's answer from
		/// the alert.
		/// </summary>
		async System.Threading.Tasks.Task<bool> PromptDiscardUnsavedChanges()
		{
			if (!hasUnsavedChanges)
			{
				return true;
			}

			isSubmenuOpen = true;
			bool result = await (await GalnefenToolbox.I.GetAlertMenu()).PromptConfirm(unsavedAlertHeader, unsavedAlertContent, unsavedAlertYes, unsavedAlertNo);
			isSubmenuOpen = false;

			return result;
		}

		/// <summary>
		/// Uses unscaled time because scaled time stops at a time scale of zero. With a lerp time
		/// of 0.1 s and about 0.05 s elapsed, the clamped fraction is 0.5, which VoHelp.Smooth
		/// shapes before it blends from the start scale toward goalScale.
		/// </summary>
		async System.Threading.Tasks.Task LerpTimescale(float goalScale)
		{
			try
			{
				float startScale = Time.timeScale;
				float t = 0;
				while (t < resumeTimeScaleLerpTime)
				{
					t += Time.unscaledDeltaTime;
					float slerp = VoHelp.Smooth(Mathf.Clamp01(t / resumeTimeScaleLerpTime), 1);
					Time.timeScale = Mathf.Lerp(startScale, goalScale, slerp);
					await AsyncUtils.WaitOneFrame();
				}
			}
			catch (System.Exception e)
			{
				AsyncUtils.HandleException(e);
			}
		}
	}
}

/*
 * Keeps one settings category tied to its child SettingsState and lets the player commit, revert
 * or reset that category. Showing the category snapshots its state as JSON together with its
 * runtime type. Cancelling rebuilds the state from that snapshot, while applying clears the dirty
 * flag and takes a new snapshot. When categoryKey is empty or the lookup fails, categoryState is
 * null, and every state operation does nothing or returns false.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace Galnefen
{
	public class SettingsCategoryController : MonoBehaviour
	{

		public SettingsCategoryView view;
		public ToggleButton headerToggle;

		[Tooltip("Do we show the apply changes / cancel changes / default settings buttons?")]
		public bool showApplyOptions = true;
		
		public string resetPromptHeader = "Reset to Defaults";
		public string resetPromptContent = "Are you sure you want to reset this category to its default settings? This will discard your changes.";

		[Tooltip("The key in the main SettingsState that references this category's child SettingsState")]
		public string categoryKey;

		/// <summary>
		/// The root state passed to SetupState; category values live in the child found under
		/// categoryKey.
		/// </summary>
		public SettingsState settingsState { get; private set; } = null;
		public SettingsState categoryState { get; private set; } = null;
		public virtual bool isDirty
		{
			get
			{
				if (categoryState == null)
				{
					return false;
				}
				return categoryState.isDirty;
			}
		}

		/// <summary>
		/// JSON snapshot taken by SaveCurrentState; CancelChanges needs it together with savedType
		/// to rebuild the state.
		/// </summary>
		protected string savedState;
		protected System.Type savedType;
		
		/// <summary>
		/// Must run before Setup, because Setup and every later operation read categoryState.
		/// </summary>
		public void SetupState(SettingsState settingsState)
		{
			this.settingsState = settingsState;
			if (string.IsNullOrEmpty(categoryKey))
			{
				categoryState = null;
			}
			else
			{
				categoryState = settingsState.GetState(categoryKey) as SettingsState;
			}
		}

		public virtual void Setup()
		{
			view.SetState(categoryState);
			ShowCurrentSettings();
		}

		/// <summary>
		/// The snapshot is taken before the view appears, so Cancel reverts to the values present
		/// when the category was opened.
		/// </summary>
		public virtual void Show()
		{
			SaveCurrentState();
			view.Show();
			headerToggle.isOn = true;
		}

		public virtual void Hide()
		{
			headerToggle.isOn = false;
			view.Hide();
		}

		protected void SaveCurrentState()
		{
			if (categoryState != null)
			{
				savedState = categoryState.ToJson(true);
				savedType = categoryState.GetType();
			}
		}

		protected virtual void ShowCurrentSettings()
		{
			if (categoryState == null)
			{
				return;
			}
			// Includes inactive children and skips Custom options, which have no key to bind.
			var options = GetComponentsInChildren<SettingsOptionView>(true);
			for (int i = 0; i < options.Length; ++i)
			{
				if (!options[i].isStandardOption)
				{
					continue;
				}
				options[i].SetState(categoryState);
			}
		}

		public virtual async Task<bool> ApplyChanges()
		{
			if (categoryState == null)
			{
				return false;
			}
			// Re-snapshotting makes the applied values the new baseline for a later Cancel.
			categoryState.isDirty = false;
			SaveCurrentState();
			return true;
		}

		public virtual void CancelChanges()
		{
			if (categoryState == null)
			{
				return;
			}
			// Replaces categoryState with a new object built from the snapshot, puts it in the
			// shared state under its key, then pushes it to the view and to every standard option.
			categoryState = SerializableState.FromJson(savedState, savedType) as SettingsState;
			settingsState.SetState(categoryKey, categoryState);
			view.SetState(categoryState);
			ShowCurrentSettings();
		}

		public virtual async void ResetToDefaults()
		{
			if (categoryState == null)
			{
				return;
			}
			// Resets only after the player confirms; null labels are passed for both buttons.
			if (await (await GalnefenToolbox.I.GetAlertMenu()).PromptConfirm(resetPromptHeader, resetPromptContent, null, null))
			{
				categoryState.ResetToDefaults();
				categoryState.isDirty = false;
				ShowCurrentSettings();
			}
		}
	}
}

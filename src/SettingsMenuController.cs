/*
 * Runs the settings menu as an awaitable dialog built from its categories. On enable, it binds
 * every category to the shared settings state, sets each one up, hands the array to the view and
 * subscribes to the view's events. Apply, cancel and reset go to the view's current category.
 * Switching categories or closing first asks about unsaved changes. Resolve opens the view, waits
 * for isDone and closes it again, with input disabled during both transitions.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Serialization;
using Galnefen.AssetManagement;

namespace Galnefen
{
	public class SettingsMenuController : AddressableMonoBehaviour
	{
		public SettingsMenuView view;

		public SettingsCategoryController[] categories;

		[Header("Prompt Strings")]
		public string changesPromptHeader = "Unsaved Changes";
		public string changesPromptContent = "This category has unsaved changes.";
		public string changesPromptCancel = "Cancel";
		public string changesPromptApply = "Apply";
		public string changesPromptDiscard = "Discard";

		/// <summary>
		/// Set only by OnComplete once nothing unsaved is left pending; Resolve polls it.
		/// </summary>
		bool isDone = false;
		/// <summary>
		/// Blocks a second category switch while an unsaved-changes prompt is still open.
		/// </summary>
		bool resolvingGoto = false;

		void OnEnable()
		{
			// Every category gets its state before any Setup runs, so Setup always sees a resolved
			// categoryState.
			for (int i = 0; i < categories.Length; ++i)
			{
				categories[i].SetupState(SettingsController.I.state);
			}
			for (int i = 0; i < categories.Length; ++i)
			{
				categories[i].Setup();
			}
			view.SetupView(categories);

			view.onComplete += OnComplete;
			view.onGotoCategory += OnGotoCategory;
			view.onCancelChanges += OnCancelChanges;
			view.onApplyChanges += OnApplyChanges;
			view.onApplyDefaults += OnApplyDefaults;
		}

		void OnDisable()
		{
			view.ClearView();

			view.onComplete -= OnComplete;
			view.onGotoCategory -= OnGotoCategory;
			view.onCancelChanges -= OnCancelChanges;
			view.onApplyChanges -= OnApplyChanges;
			view.onApplyDefaults -= OnApplyDefaults;
		}

		void OnCancelChanges()
		{
			view.currentCategory.CancelChanges();
		}

		void OnApplyChanges()
		{
			view.currentCategory.ApplyChanges();
		}

		void OnApplyDefaults()
		{
			view.currentCategory.ResetToDefaults();
		}

		/// <summary>
		/// Option 1 applies, option 2 discards by reverting to the snapshot, and either one returns
		/// true. Any other index, including the cancel choice, leaves the category dirty and
		/// returns false.
		/// </summary>
		async Task<bool> ConfirmChanges()
		{
			var action = await (await GalnefenToolbox.I.GetAlertMenu()).PromptOptions(changesPromptHeader,
				changesPromptContent, changesPromptCancel, changesPromptApply, changesPromptDiscard);
			switch (action)
			{
				default:
					return false;
				case 1:
					await view.currentCategory.ApplyChanges();
					return true;
				case 2:
					view.currentCategory.CancelChanges();
					return true;
			}
		}

		/// <summary>
		/// When the current category is dirty, navigation continues only if the player applied or
		/// discarded.
		/// </summary>
		async void OnGotoCategory(int index)
		{
			if (resolvingGoto)
			{
				return;
			}
			resolvingGoto = true;

			if (view.currentCategory.isDirty)
			{
				// Ensure the current header is focused so the player knows where they are
				view.currentCategory.headerToggle.isOn = true;

				// Ask unsaved changes
				if (!(await ConfirmChanges()))
				{
					// Cancel navigation
					resolvingGoto = false;
					return;
				}
			}

			view.ShowCategory(index);
			resolvingGoto = false;
		}

		/// <summary>
		/// Closing is refused while changes stay unresolved; the player stays in the menu.
		/// </summary>
		async void OnComplete()
		{
			if (view.currentCategory.isDirty)
			{
				if (!(await ConfirmChanges()))
				{
					return;
				}
			}

			isDone = true;
		}

		public async Task<SettingsState> Resolve()
		{
			try
			{
				// Input is disabled only while the view animates open or closed, then handed back.
				GalnefenInput.I.AddDisableRequest();
				await view.Open();
				GalnefenInput.I.RemoveDisableRequest();

				// Reset before waiting so a completion left over from an earlier session does not
				// end this one at once.
				isDone = false;
				await AsyncUtils.WaitUntil(() => isDone, this);

				GalnefenInput.I.AddDisableRequest();
				await view.Close();
				GalnefenInput.I.RemoveDisableRequest();
			}
			catch (System.Exception e)
			{
				AsyncUtils.HandleException(e);
			}
			// Returns the shared state object, whether or not anything changed.
			return SettingsController.I.state;
		}
	}
}

/*
 * Presents the settings categories, tracks the one on screen and turns button presses and the
 * close action into events for the controller. SetupView must run before Update or ShowCategory,
 * since both index into categories. ShowCategory hides every other category and points the apply,
 * cancel and reset row at the shown category's option group.
 */
using UnityEngine;

namespace Galnefen
{
	public class SettingsMenuView : OpenCloseView
	{

		public string closeAction = "UI/Cancel";

		public System.Action onComplete;
		public System.Action<int> onGotoCategory;
		public System.Action onCancelChanges;
		public System.Action onApplyChanges;
		public System.Action onApplyDefaults;

		public ToggleButton backButton;

		[Header("Apply Changes")]
		public ToggleButton applyChangesButton;
		public ToggleButton applyDefaultsButton;
		public ToggleButton cancelChangesButton;
		public SettingsOptionView applyOptionGroup;

		public SettingsCategoryController[] categories { get; private set; }
		/// <summary>
		/// Throws if read before SetupView or after ClearView, because categories is null then.
		/// </summary>
		public SettingsCategoryController currentCategory { get { return categories[onIndex]; } }

		/// <summary>
		/// Not reset by ClearView, so reopening the menu returns to the last shown category.
		/// </summary>
		int onIndex;

		public void SetupView(SettingsCategoryController[] categories)
		{
			this.categories = categories;

			for (int i = 0; i < categories.Length; ++i)
			{
				// Copied per iteration so each closure captures its own index instead of the
				// shared loop variable.
				int index = i;
				categories[i].headerToggle.onConfirm = () => { onGotoCategory?.Invoke(index); };
			}
			// These handlers are added with +=, while header toggles are assigned; ClearView nulls
			// both kinds.
			backButton.onConfirm += () => { onComplete?.Invoke(); };
			cancelChangesButton.onConfirm += () => { onCancelChanges?.Invoke(); };
			applyChangesButton.onConfirm += () => { onApplyChanges?.Invoke(); };
			applyDefaultsButton.onConfirm += () => { onApplyDefaults?.Invoke(); };

			ShowCategory(onIndex);
		}

		public void ClearView()
		{
			for (int i = 0; i < categories.Length; ++i)
			{
				categories[i].headerToggle.onConfirm = null;
			}
			categories = null;
            backButton.onConfirm = null;
            cancelChangesButton.onConfirm = null;
            applyChangesButton.onConfirm = null;
            applyDefaultsButton.onConfirm = null;
        }

        void Update()
		{
			if (!isOpen)
			{
				return;
			}

			if (currentCategory.categoryState != null)
			{
				// Apply and Cancel are clickable only while the category has unsaved changes.
				applyChangesButton.interactable = currentCategory.categoryState.isDirty;
				cancelChangesButton.interactable = currentCategory.categoryState.isDirty;
			}

			// Closing is ignored while a button group holds focus or an alert is open, so the
			// cancel press reaches that group or alert first.
			if (GalnefenInput.I.GetAction(closeAction).triggered && !ToggleButtonGroup.IsAnythingFocused() && !AlertMenuController.isActive)
			{
				onComplete?.Invoke();
			}
		}

		public void ShowCategory(int gotoIndex)
		{
			// Lose all focus so the new settings can snatch 'it'
			ToggleButtonGroup.LoseFocusAll();

			for (int i = 0; i < categories.Length; ++i)
			{
				if (i == gotoIndex)
				{
					continue;
				}
				categories[i].Hide();
			}

			onIndex = gotoIndex;
			if (categories[onIndex].showApplyOptions)
			{
				applyOptionGroup.gameObject.SetActive(true);
				// The row's group toggle now points at this category's option group, so navigation
				// links the two.
				applyOptionGroup.groupToggle.group = categories[onIndex].view.optionGroup;
			}
			else
			{
				applyOptionGroup.gameObject.SetActive(false);
			}
			categories[onIndex].Show();
		}
	}
}

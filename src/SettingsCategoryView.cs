/*
 * A category's panel that is shown and hidden by toggling its GameObject. Its enable and disable
 * handlers manage focus priority. With an option group, that group is queued for focus at
 * focusGroupPriority. Without one, the global minimum focus priority is raised for as long as the
 * panel is enabled.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Galnefen
{
	public class SettingsCategoryView : MonoBehaviour
	{
		public System.Action onApply;
		public System.Action onCancel;
		public System.Action onResetToDefaults;

		public SettingsState categoryState { get; private set; }

		public ToggleButtonGroup optionGroup;
		public int focusGroupPriority = 100;

		/// <summary>
		/// Holds the minimum focus priority from before this panel raised it; OnDisable restores
		/// it, so enable and disable must come in pairs.
		/// </summary>
		int savedMinimumFocus;

		protected virtual void OnEnable()
		{
			if (optionGroup != null)
			{
				ToggleButtonGroup.RegisterPendingFocus(optionGroup, focusGroupPriority);
			}
			else
			{
				savedMinimumFocus = ToggleButtonGroup.GetMinimumFocusPriority();
				ToggleButtonGroup.SetMinimumFocusPriority(focusGroupPriority);
			}
		}

		protected virtual void OnDisable()
		{
			if (optionGroup != null)
			{
				ToggleButtonGroup.UnregisterPendingFocus(optionGroup);
			}
			else
			{
				ToggleButtonGroup.SetMinimumFocusPriority(savedMinimumFocus);
			}
		}

		public virtual void SetState(SettingsState categoryState)
		{
			this.categoryState = categoryState;
		}

		public virtual void Show()
		{
			// Activating the GameObject runs OnEnable, which applies the focus handling above.
			gameObject.SetActive(true);
		}

		public virtual void Hide()
		{
			gameObject.SetActive(false);
		}
	}
}

/*
 * Binds one settings control, a toggle list or a slider, to the key optionKey in a SettingsState.
 * Confirming the option's header toggle moves focus into the option's own button group and
 * remembers which group was focused before. When that group loses focus, the remembered group is
 * focused again. Player changes are offset by intOffset, raised as events, written into the state
 * and mark it dirty. ShowSavedValue pushes the stored value back into the controls, with
 * suppressEvents set, so those programmatic changes do not write back into the state or mark it
 * dirty. Confirm or cancel inside the group reloads the displayed value from the state.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;

namespace Galnefen
{
	[RequireComponent(typeof(ToggleButton))]
	public class SettingsOptionView : MonoBehaviour
	{
		public System.Action<string, int> onChangeBool;
		public System.Action<string, int> onChangeInt;
		public System.Action<string, float> onChangeFloat;

		public enum ControlType
		{
			Custom,
			BoolToggle,
			IntToggleList,
			IntSlider,
			IntDropdown,
			FloatSlider,
		}
		
		public ToggleButton groupToggle { get { return GetComponent<ToggleButton>(); } }
		public ToggleButtonGroup group;

		[FormerlySerializedAs("controlType")]
		public ControlType controlType;

		[HideIfEnum("controlType", "Custom")]
		public string optionKey;

		[ShowIfEnum("controlType", "IntToggleList", "IntSlider", "IntDropdown")]
		[Tooltip("Use this field if you want to offset the int value that you are saving/setting. (For example, if you are setting an enum where the 0 value is invalid)")]
		public int intOffset;

		/// <summary>
		/// Lets left or right act only from the second frame the header is selected, so the press
		/// that selected it is not reused.
		/// </summary>
		bool wasSelected;

		/// <summary>
		/// The group that held focus before this option's group took it; restored and cleared on
		/// lose focus.
		/// </summary>
		ToggleButtonGroup saveGroup;

		List<ToggleButton> watchingToggles;
		SliderToggleButton watchingSlider;

		public SettingsState saveState { get; private set; } = null;

		bool savedDirty;
		bool savedBool;
		int savedInt;
		float savedFloat;

		/// <summary>
		/// Set while ShowSavedValue drives controls, so OnClick and OnNewSliderValue ignore the
		/// changes that causes.
		/// </summary>
		bool suppressEvents;

		public bool isStandardOption { get { return controlType != ControlType.Custom; } }
		public bool isBool { get { return controlType == ControlType.BoolToggle; } }
		public bool isInt { get { return controlType == ControlType.IntToggleList || controlType == ControlType.IntSlider || controlType == ControlType.IntDropdown; } }
		public bool isFloat { get { return controlType == ControlType.FloatSlider; } }
		bool isSlider { get { return controlType == ControlType.IntSlider || controlType == ControlType.FloatSlider; } }

		private void OnEnable()
		{
			groupToggle.onConfirm += FocusGroup;
			group.onLoseFocus += OnGroupLoseFocus;
			group.onConfirm += OnGroupConfirm;
			group.onCancel += OnGroupCancel;

			if (isStandardOption)
			{
				// Only children in this option's own group are wired, so the header toggle itself
				// is not treated as a value.
				watchingToggles = GetChildToggleButtons();
				foreach (var toggle in watchingToggles)
				{
					toggle.onConfirm = () => OnClick(toggle);
				}
				if (isSlider)
				{
					watchingSlider = GetComponentInChildren<SliderToggleButton>();
					watchingSlider.onNewValue += OnNewSliderValue;
				}

				if (saveState != null)
				{
					// Showing the value waits one frame through the coroutine instead of running
					// inside OnEnable.
					StartCoroutine(ShowSavedValueNextFrame());
				}
			}
		}

		void OnDisable()
		{
			groupToggle.onConfirm -= FocusGroup;
			group.onLoseFocus -= OnGroupLoseFocus;
			group.onConfirm -= OnGroupConfirm;
			group.onCancel -= OnGroupCancel;

			if (isStandardOption)
			{
				foreach (var toggle in watchingToggles)
				{
					toggle.onConfirm = null;
				}
				if (isSlider)
				{
					watchingSlider.onNewValue -= OnNewSliderValue;
					watchingSlider = null;
				}
			}
		}

        private void Update()
        {
			if (group.isFocused)
			{
				// Moving up or down while inside the group releases it, and OnGroupLoseFocus then
				// refocuses the saved group.
				if (GalnefenInput.I.IsUpButtonDown() || GalnefenInput.I.IsDownButtonDown())
				{
					group.LoseFocus(true);
				}
			}

			if (!groupToggle.isSelected)
			{
				wasSelected = false;
				return;
			}

			if (!wasSelected)
			{
				wasSelected = true;
				return;
			}

			if (GalnefenInput.I.IsLeftButtonDown() || GalnefenInput.I.IsRightButtonDown())
			{
				// Left or right on a selected header turns it on, entering the option without a
				// confirm press.
				groupToggle.isOn = true;
			}
		}

		void FocusGroup()
		{
			saveGroup = ToggleButtonGroup.GetFocusedGroup();
			ToggleButtonGroup.LoseFocusAll();

			if (controlType == ControlType.IntToggleList)
			{
				// A toggle list starts focus on the toggle that is currently on.
				group.Focus(group.sortedToggles.FirstOrDefault(t => t.isOn));
			}
			else
			{
				group.Focus();
			}

			if (saveState != null)
			{
				// Records the dirty flag as it was on entering the group.
				savedDirty = saveState.isDirty;
			}
		}

		void OnGroupLoseFocus()
		{
			// Skipped outside play mode, so editor-time focus changes do not move focus between
			// groups.
			if (!Application.isPlaying)
			{
				return;
			}
			if (saveGroup != null)
			{
				saveGroup.Focus();
				saveGroup = null;
			}
		}

		/// <summary>
		/// Confirm and cancel both refresh the controls from the state.
		/// </summary>
		void OnGroupConfirm()
		{
			if (saveState != null)
			{
				ShowSavedValue();
			}
		}

		void OnGroupCancel()
		{
			OnGroupConfirm();
		}

		public void SetState(SettingsState saveState)
		{
			this.saveState = saveState;
			if (string.IsNullOrEmpty(optionKey))
			{
				Debug.LogError(name + ": setting a state, but no SettingKey has been assigned.");
			}
			// Inactive options skip this; they show the value through OnEnable's deferred call
			// instead.
			if (isActiveAndEnabled)
			{
				ShowSavedValue();
			}
		}

		public void ClearState()
		{
			saveState = null;
		}

		void OnClick(ToggleButton toggleButton)
		{
			if (suppressEvents)
			{
				return;
			}
			if (controlType == ControlType.IntToggleList)
			{
				// The list is rebuilt before each lookup, so the index follows the toggles'
				// current order under the group's RectTransform.
				group.BuildSortedToggleList(group.GetComponent<RectTransform>());
				int value = group.sortedToggles.IndexOf(toggleButton) + intOffset;
				onChangeInt?.Invoke(optionKey, value);
				saveState?.SetInt(optionKey, value);
			}
			saveState.isDirty = true;
		}

		void OnNewSliderValue(float value)
		{
			if (suppressEvents)
			{
				return;
			}
			if (isFloat)
			{
				onChangeFloat?.Invoke(optionKey, value);
				saveState?.SetFloat(optionKey, value);
			}
			else if (isInt)
			{
				// The cast truncates, so a slider value of 2.7 with an offset of 1 saves as 3.
				int ivalue = (int)value + intOffset;
				onChangeInt?.Invoke(optionKey, ivalue);
				saveState?.SetInt(optionKey, ivalue);
			}
			saveState.isDirty = true;
		}

		List<ToggleButton> GetChildToggleButtons()
		{
			// Uses GetComponentsInChildren without the inactive flag, so only active toggles in
			// this option's group are kept.
			return GetComponentsInChildren<ToggleButton>().Where(tb => tb.group == group).ToList();
		}

		IEnumerator ShowSavedValueNextFrame()
		{
			yield return null;
			ShowSavedValue();
		}

		void ShowSavedValue()
		{
			if (saveState == null)
			{
				Debug.LogError(name + ": Trying to update save value, but we have not been assigned a dictionary.");
			}
			suppressEvents = true;
			if (isInt)
			{
				savedInt = saveState.GetInt(optionKey);
			}
			else if (isBool)
			{
				savedBool = saveState.GetBool(optionKey);
			}
			else if (isFloat)
			{
				savedFloat = saveState.GetFloat(optionKey);
			}
			switch (controlType)
			{
				case ControlType.BoolToggle:
					Debug.LogWarning("BoolToggle not implemented");
					break;
				case ControlType.IntSlider:
					// Stored values are converted back to control space by subtracting intOffset.
					GetComponentInChildren<SliderToggleButton>().value = savedInt - intOffset;
					break;
				case ControlType.FloatSlider:
					GetComponentInChildren<SliderToggleButton>().value = savedFloat;
					break;
				case ControlType.IntToggleList:
					// our group didnt have the 'BuildSortedToggleList' defined at the time
					if (group.sortedToggles == null)
					{
						group.BuildSortedToggleList(group.GetComponent<RectTransform>());
					}
					// Handle this 'invalid' state so the game can still run
					try
					{
						// An index outside the list is caught and logged, so a stored value the
						// list cannot show leaves the display unchanged instead of throwing.
						group.sortedToggles[(savedInt - intOffset)].isOn = true;
					}
					catch
					{
						Debug.LogError($"SettingsOptionView {name}: ToggleList index mismatch. Index: {savedInt - intOffset}. Array Length: {group.sortedToggles.Count}.", this);
					}
					break;
				case ControlType.IntDropdown:
					Debug.LogWarning("IntDropdown not implemented");
					break;
				case ControlType.Custom:
					Debug.LogWarning(name + ": Trying to set a dictionary, but the ControlType is set to Custom", this);
					break;
			}
			suppressEvents = false;
		}
	}
}

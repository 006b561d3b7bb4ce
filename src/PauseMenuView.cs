/*
 * Bridges the pause menu's four buttons to plain actions that the controller subscribes to. While
 * enabled, it also claims input focus for its button group.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Galnefen
{
	public class PauseMenuView : OpenCloseView
	{

		public string menuAction = "UI/Menu";

		public Action onClickResume;
		public Action onClickSettings;
		public Action onClickMenu;
		public Action onClickQuit;
		
		public ToggleButton resumeButton;
		public ToggleButton settingsButton;
		public ToggleButton menuButton;
		public ToggleButton quitButton;

		public ToggleButtonGroup buttonGroup;

		protected override void OnEnable()
		{
			base.OnEnable();

			// Reassigned rather than added to, so enabling the view repeatedly never stacks
			// handlers.
			resumeButton.onConfirm = () => { onClickResume?.Invoke(); };
			settingsButton.onConfirm = () => { onClickSettings?.Invoke(); };
			menuButton.onConfirm = () => { onClickMenu?.Invoke(); };
			quitButton.onConfirm = () => { onClickQuit?.Invoke(); };

			// The priority of 9999 lets this group win pending focus over lower-priority groups.
			ToggleButtonGroup.RegisterPendingFocus(buttonGroup, 9999);
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			resumeButton.onConfirm = null;
			settingsButton.onConfirm = null;
			menuButton.onConfirm = null;
			quitButton.onConfirm = null;

			// Drops this group's focus so another group can take it once the menu is gone.
			buttonGroup.LoseFocus(true);

			ToggleButtonGroup.UnregisterPendingFocus(buttonGroup);
		}

	}
}

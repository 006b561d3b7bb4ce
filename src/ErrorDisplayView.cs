/*
 * Shows one orientation of the crash screen. While enabled, it queues its button group for focus
 * and turns its three buttons into the onEmail, onCopy and onQuit events. On the first frame after
 * each enable, it scrolls the error text to the top.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Galnefen
{
    public class ErrorDisplayView : MonoBehaviour
    {
        public Action onEmail;
        public Action onCopy;
        public Action onQuit;

        public ToggleButtonGroup buttonGroup;
        public ToggleButton emailButton;
        public ToggleButton copyButton;
        public ToggleButton quitButton;
        public ScrollRect scrollRect;
        public TMP_Text errorField;
        public TMP_Text stackField;

        /// <summary>
        /// Set on every enable, so each time the controller switches this view back on, the text is
        /// scrolled to the top again.
        /// </summary>
        private bool firstFrame;

        private void OnEnable()
        {
            firstFrame = true;
            ToggleButtonGroup.RegisterPendingFocus(buttonGroup, int.MaxValue);
            // Handlers are assigned with =, which replaces any others, and are cleared to null in
            // OnDisable.
            emailButton.onConfirm = delegate () { onEmail?.Invoke(); };
            copyButton.onConfirm = delegate () { onCopy?.Invoke(); };
            quitButton.onConfirm = delegate () { onQuit?.Invoke(); };
        }

        private void OnDisable()
        {
            ToggleButtonGroup.UnregisterPendingFocus(buttonGroup);
            emailButton.onConfirm = null;
            copyButton.onConfirm = null;
            quitButton.onConfirm = null;
        }

        private void Update()
        {
            if (firstFrame)
            {
                // We need a frame to reflow before scrolling to the top.
                firstFrame = false;
                // Forces a layout pass so the content size reflects the new text before the
                // position is set; for a vertical ScrollRect, 1 is the top.
                Canvas.ForceUpdateCanvases();
                scrollRect.verticalNormalizedPosition = 1;
                // The scrollbar is optional; when one is present, it is set to match.
                if (scrollRect.verticalScrollbar != null)
                    scrollRect.verticalScrollbar.value = 1;
            }
        }

        // Displays error data in this view's fields.
        public void ShowError(string error, string stack)
        {
            errorField.text = error;
            stackField.text = stack;
        }
    }
}

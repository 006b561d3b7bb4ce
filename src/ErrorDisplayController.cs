/*
 * Runs the crash screen. On wake it stops game time and clears button focus, and each frame it
 * shows either the landscape or the portrait view according to the screen's shape. ShowError joins
 * the error log and the stack into one text, stores it, and pushes it with the build version to
 * both views. Buttons on either view call back here to open a pre-filled bug-report e-mail, copy
 * the version and error to the clipboard, or quit.
 */
using System.Text;
using UnityEngine;
using Galnefen.AssetManagement;

namespace Galnefen
{
    // Controller for the error view, which allows us to expose bugs to the user.
    public class ErrorDisplayController : AddressableMonoBehaviour
    {
        public ErrorDisplayView landscapeView;
        public ErrorDisplayView portraitView;

        private string fullError;

        /// <summary>
        /// Builds a new two-element array on every read; both views are subscribed and filled,
        /// whichever one is visible.
        /// </summary>
        public ErrorDisplayView[] views { get => new ErrorDisplayView[] { landscapeView, portraitView}; }

        private void Awake()
        {
            // prevent our loader sequence from executing during an error
            Time.timeScale = 0;
            ToggleButtonGroup.LoseFocusAll();
        }

        private void OnEnable()
        {
            foreach (var view in views)
            {
                view.onEmail += OnSendEmail;
                view.onCopy += OnCopyStack;
                view.onQuit += OnQuit;
            }
        }

        private void OnDisable()
        {
            foreach (var view in views)
            {
                view.onEmail -= OnSendEmail;
                view.onCopy -= OnCopyStack;
                view.onQuit -= OnQuit;
            }
        }

        private void Update()
        {
            // A square screen counts as portrait, because only a strictly wider screen picks
            // landscape. Since the views are toggled every frame, the visible one follows rotation
            // and window resizing.
            if (Screen.width > Screen.height)
            {
                portraitView.gameObject.SetActive(false);
                landscapeView.gameObject.SetActive(true);
            }
            else
            {
                landscapeView.gameObject.SetActive(false);
                portraitView.gameObject.SetActive(true);
            }
        }

        public void ShowError(string fullErrorLog, string stack)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(fullErrorLog);
            builder.AppendLine(stack);
            fullError = builder.ToString();

            foreach (var view in views)
                view.ShowError(BuildData.I.buildVersion, fullError);
        }

        private void OnSendEmail()
        {
            // Builds a mailto URI whose subject holds the product name and build version and whose
            // body holds a prompt for the user followed by the stored error text; each part is
            // percent-escaped before OpenURL hands the URI to the system.
            StringBuilder mailto = new StringBuilder();
            mailto.Append("mailto:bugs@game-studio.example");
            mailto.Append("?subject=");
            mailto.Append(System.Uri.EscapeUriString(Application.productName + " Crash (" + BuildData.I.buildVersion + ")"));
            mailto.Append("&body=");
            mailto.Append(System.Uri.EscapeUriString("Please describe what you were doing when the crash occurred:\n\n\n\nDebug Output:\n"));
            mailto.Append(System.Uri.EscapeUriString(fullError));
            Application.OpenURL(mailto.ToString());
        }

        private void OnCopyStack()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(BuildData.I.buildVersion);
            builder.AppendLine(fullError);
            // Places the build version line followed by the stored error text on the system
            // clipboard.
            GUIUtility.systemCopyBuffer = builder.ToString();
        }

        private void OnQuit()
        {
            GalnefenToolbox.I.platform.Quit();
        }
    }
}

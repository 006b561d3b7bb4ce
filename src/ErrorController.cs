/*
 * Watches the log for exceptions (logged errors are recoverable and are left to the log). The
 * first one creates the error screen from its prefab, as a child of this object, and shows that
 * message and stack; later ones are left out so the screen keeps the first cause. It survives
 * scene loads and stops listening when destroyed.
 */
using UnityEngine;

namespace Galnefen
{
    public class ErrorController : MonoBehaviour
    {
        public ErrorDisplayController errorDisplayPrefab;

        private bool shown;

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
            Application.logMessageReceived += OnLogMessage;
        }

        private void OnDestroy()
        {
            Application.logMessageReceived -= OnLogMessage;
        }

        private void OnLogMessage(string condition, string stackTrace, LogType type)
        {
            if (type != LogType.Exception || shown)
            {
                return;
            }
            // Set first, so an error logged while the screen wakes or shows does not open a
            // second one.
            shown = true;
            var errorDisplay = Instantiate(errorDisplayPrefab, transform);
            errorDisplay.ShowError(condition, stackTrace);
        }
    }
}

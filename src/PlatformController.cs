/*
 * The scene object that drives the static PlatformState: it sets the platform values and starts
 * the input listeners when it wakes, runs PlatformState's per-frame update, and stops the
 * listeners when destroyed. It survives scene loads and is what menus call to quit the game.
 */
using UnityEngine;

namespace Galnefen
{
    public class PlatformController : MonoBehaviour
    {
        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
            PlatformState.InitializeStaticValues();
            PlatformState.StartListeners();
        }

        private void Update()
        {
            PlatformState.Update();
        }

        private void OnDestroy()
        {
            PlatformState.StopListeners();
        }

        public void Quit()
        {
            Application.Quit();
        }
    }
}

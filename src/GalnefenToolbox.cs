/*
 * Persistent singleton that creates the error, platform, input and settings managers from prefabs
 * when it awakes. It loads the alert, settings and pause menus through Addressables only when
 * first asked for. Each loaded menu is cached and created as a child of the toolbox, and the input
 * manager's disable requests cover the asynchronous load.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Galnefen.AssetManagement;

namespace Galnefen
{
    public class GalnefenToolbox : AddressableMonoBehaviour
    {
        public static GalnefenToolbox I;

        [Header("Managers")]
        public GalnefenInput inputManagerPrefab;
        public PlatformController platformManagerPrefab;
        public SettingsController settingsPrefab;
        public ErrorController errorManagerPrefab;

        [Header("Menus")]
        public AssetReferenceAlertMenu alertMenuReference;
        public AssetReferenceSettingsMenu settingsMenuReference;
        public AssetReferencePauseMenu pauseMenuReference;

        private AlertMenuController alertMenu;
        private SettingsMenuController settingsMenu;
        private PauseMenuController pauseMenu;

        public GalnefenInput input { get; private set; }
        public PlatformController platform { get; private set; }
        public SettingsController settings { get; private set; }
        public ErrorController errorManager { get; private set; }

        /// <summary>
        /// Reads a static flag on the pause menu type, so it can be checked before the pause menu
        /// has ever been loaded.
        /// </summary>
        public bool isPaused
        {
            get { return PauseMenuController.isActive; }
        }

        protected virtual void Awake()
        {
            // A second toolbox destroys itself and returns before creating any managers, so the
            // managers are created only by the toolbox that survives.
            if (I != null && I != this)
            {
                Destroy(gameObject);
                return;
            }
            else
            {
                I = this;
                DontDestroyOnLoad(gameObject);
            }

            // The manager instances are not parented to the toolbox, and each one is renamed so
            // that it is easy to find in the hierarchy.
            errorManager = Instantiate(errorManagerPrefab);
            errorManager.name = "ErrorManager";

            platform = Instantiate(platformManagerPrefab);
            platform.name = "PlatformManager";

            input = Instantiate(inputManagerPrefab);
            input.name = "InputManager";

            settings = Instantiate(settingsPrefab);
            settings.name = "SettingsManager";
        }

        public async Task<AlertMenuController> GetAlertMenu()
        {
            // The check uses Unity's null comparison, so a cached menu that has been destroyed
            // counts as missing and is loaded again.
            if (alertMenu != null)
            {
                return alertMenu;
            }

            // The load is bracketed by an add and a remove disable request on the input manager,
            // one before the await and one after.
            GalnefenInput.I.AddDisableRequest();
            AlertMenuController prefab = await alertMenuReference.LoadAssetAsync().Task;
            GalnefenInput.I.RemoveDisableRequest();

            // Making it a child of the persistent toolbox means the menu also survives scene
            // loads.
            alertMenu = Instantiate(prefab, transform);
            return alertMenu;
        }

        /// <summary>
        /// Same pattern as GetAlertMenu: return the cached menu, or load the prefab while input is
        /// disabled, then instantiate it under the toolbox.
        /// </summary>
        public async Task<SettingsMenuController> GetSettingsMenu()
        {
            if (settingsMenu != null)
            {
                return settingsMenu;
            }

            GalnefenInput.I.AddDisableRequest();
            SettingsMenuController prefab = await settingsMenuReference.LoadAssetAsync().Task;
            GalnefenInput.I.RemoveDisableRequest();

            settingsMenu = Instantiate(prefab, transform);
            return settingsMenu;
        }

        /// <summary>
        /// Same pattern as GetAlertMenu, applied to the pause menu reference.
        /// </summary>
        public async Task<PauseMenuController> GetPauseMenu()
        {
            if (pauseMenu != null)
            {
                return pauseMenu;
            }

            GalnefenInput.I.AddDisableRequest();
            PauseMenuController prefab = await pauseMenuReference.LoadAssetAsync().Task;
            GalnefenInput.I.RemoveDisableRequest();

            pauseMenu = Instantiate(prefab, transform);
            return pauseMenu;
        }
    }
}

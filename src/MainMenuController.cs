/*
 * Answers the main menu's button events. While enabled, it queues the menu's button group for
 * focus. Its handlers load the start scene, open the settings menu and wait for it to resolve,
 * quit through the platform object, or open a social link. Every handler is virtual, so a derived
 * menu can replace it.
 */
using Galnefen.AssetManagement;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Galnefen
{
    public class MainMenuController : AddressableMonoBehaviour
    {
        public MainMenuView view;
        public string startSceneName;

        public virtual void OnEnable()
        {
            ToggleButtonGroup.RegisterPendingFocus(view.buttonGroup);

            view.onClickStart += OnClickStart;
            view.onClickSettings += OnClickSettings;
            view.onClickQuit += OnClickQuit;
            view.onClickSocial += OnClickSocial;
        }

        public virtual void OnDisable()
        {
            ToggleButtonGroup.UnregisterPendingFocus(view.buttonGroup);

            view.onClickStart -= OnClickStart;
            view.onClickSettings -= OnClickSettings;
            view.onClickQuit -= OnClickQuit;
            view.onClickSocial -= OnClickSocial;
        }

        public virtual void OnClickStart()
        {
            // Single mode unloads every loaded scene, this menu's scene included, before the start
            // scene takes over.
            SceneManager.LoadScene(startSceneName, LoadSceneMode.Single);
        }

        public virtual async void OnClickSettings()
        {
            // This method is async void, so the button handler returns at once while the settings
            // menu loads and resolves.
            var menu = await GalnefenToolbox.I.GetSettingsMenu();
            await menu.Resolve();
        }

        public virtual void OnClickQuit()
        {
            GalnefenToolbox.I.platform.Quit();
        }

        public virtual void OnClickSocial(SocialLink social)
        {
            switch (social)
            {
                // Each listed SocialLink value opens its own address; any other value does
                // nothing.
                case SocialLink.Twitter: Application.OpenURL("http://game-studio.example/twitter"); break;
                case SocialLink.Discord: Application.OpenURL("http://game-studio.example/discord"); break;
            }
        }
    }
}

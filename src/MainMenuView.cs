/*
 * Wires the main menu's five buttons to plain events. Each button's onConfirm is forwarded through
 * a private method to onClickStart, onClickSettings or onClickQuit, or to onClickSocial with the
 * matching SocialLink value. Subscriptions are added on enable and removed on disable, and the
 * build version is written into the text field once in Awake.
 */
using System;
using UnityEngine;
using TMPro;

namespace Galnefen
{
    public class MainMenuView : MonoBehaviour
    {
        public Action onClickStart;
        public Action onClickSettings;
        public Action onClickQuit;
        public Action<SocialLink> onClickSocial;

        public ToggleButtonGroup buttonGroup;
        public ToggleButton startButton;
        public ToggleButton settingsButton;
        public ToggleButton quitButton;
        public ToggleButton twitterButton;
        public ToggleButton discordButton;
        public TMP_Text versionField;

        protected virtual void Awake()
        {

            // Written only once, so the label shows the version read at wake time.
            versionField.text = BuildData.I.buildVersion;
        }

        protected virtual void OnEnable()
        {
            // Added with +=, so handlers that other code has put on these buttons stay in place;
            // the matching -= in OnDisable keeps re-enabling from adding duplicates.
            startButton.onConfirm += OnClickStart;
            settingsButton.onConfirm += OnClickSettings;
            quitButton.onConfirm += OnClickQuit;
            twitterButton.onConfirm += OnClickTwitter;
            discordButton.onConfirm += OnClickDiscord;
        }

        protected virtual void OnDisable()
        {
            startButton.onConfirm -= OnClickStart;
            settingsButton.onConfirm -= OnClickSettings;
            quitButton.onConfirm -= OnClickQuit;
            twitterButton.onConfirm -= OnClickTwitter;
            discordButton.onConfirm -= OnClickDiscord;
        }

        private void OnClickStart()
        {
            onClickStart?.Invoke();
        }

        private void OnClickSettings()
        {
            onClickSettings?.Invoke();
        }

        private void OnClickQuit()
        {
            onClickQuit?.Invoke();
        }

        private void OnClickTwitter()
        {
            onClickSocial?.Invoke(SocialLink.Twitter);
        }

        private void OnClickDiscord()
        {
            onClickSocial?.Invoke(SocialLink.Discord);
        }
    }
}

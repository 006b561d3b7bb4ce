/*
 * Builds the graphics settings page. It shows the display-mode and resolution rows only where the
 * platform allows resolution changes, fills the resolution dropdown from Screen.resolutions, and
 * turns slider and dropdown input into onSetUIScale and onSetResolution events. The key fields
 * name the categoryState entries that this page and its controller share. availableResolutions is
 * kept in the same order as the dropdown labels, and that order is how a dropdown index is turned
 * back into a width and height.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Galnefen
{
    // Contains UI elements for the "Graphics" section of the game menu. Here resides basic
    // settings for display mode, resolution, and size. 
    public class GraphicsCategoryView : SettingsCategoryView
    {
        public Action<float> onSetUIScale;
        public Action<int, int> onSetResolution;

        [Header("UI Scale")]
        public SliderToggleButton uiSlider;

        [Header("Options")]
        public SettingsOptionView displayModeOption;
        public SettingsOptionView resolutionOption;
        public DropdownToggleButton resolutionDropdown;

        [Header("Keys")]
        public string resolutionWidthKey = "resolutionX";
        public string resolutionHeightKey = "resolutionY";
        public string displayModeKey = "displayMode";
        public string uiScaleKey = "uiScale";

        /// <summary>
        /// Rebuilt on every ShowSavedResolution call, so its entries stay lined up by index with
        /// the labels just given to the dropdown.
        /// </summary>
        private List<(int, int)> availableResolutions;

        protected override void OnEnable()
        {
            base.OnEnable();
            uiSlider.onNewValue += OnNewUISliderValue;
            resolutionDropdown.onChoice += OnNewResolutionChoice;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            uiSlider.onNewValue -= OnNewUISliderValue;
            resolutionDropdown.onChoice -= OnNewResolutionChoice;
        }

        public override void Show()
        {
            base.Show();

            if (PlatformState.canChangeResolution)
            {
                // Show the options that are allowed on this platform
                displayModeOption.gameObject.SetActive(true);
                resolutionOption.gameObject.SetActive(true);
                ShowSavedResolution();
            }
            else
            {
                // Show the options that are still relevant on this platform
                displayModeOption.gameObject.SetActive(false);
                resolutionOption.gameObject.SetActive(false);
            }
        }

        public void ShowSavedResolution()
        {
            // The label list and the index of the entry to mark as chosen both come from a single
            // pass of SetupResolutionList.
            resolutionDropdown.SetChoices(SetupResolutionList(out int onIndex), onIndex);
        }

        // Sets up UI elements used to show available resolutions.
        private List<string> SetupResolutionList(out int onIndex)
        {
            // Euclid's algorithm: for 1920 and 1080 it steps through (1080, 840), (840, 240),
            // (240, 120) and (120, 0), and returns 120.
            int GCD(int a, int b)
            {
                if (b == 0)
                    return a;
                else
                    return GCD(b, a % b);
            }

            // The list of available options. The user will select an entry from a
            // given resolution and aspect ratio, hence the need to track both rather
            // than just one or the other.
            availableResolutions = new List<(int, int)>();

            // Setup dropdown with available resolutions
            int screenWidth = categoryState.GetInt(resolutionWidthKey);
            int screenHeight = categoryState.GetInt(resolutionHeightKey);
            Resolution[] resolutions = Screen.resolutions;
            // Falls back to the last entry when the stored size is not listed; with an empty array
            // this is -1.
            onIndex = resolutions.Length - 1;
            List<string> resolutionStrings = new List<string>();
            for (int i = 0; i < resolutions.Length; i++)
            {
                var r = resolutions[i];
                int gcd = GCD(r.width, r.height);
                // Dividing by the GCD reduces the size to an aspect ratio, which gives labels such
                // as 1920 x 1080 (16:9).
                string ratioString = string.Format("{0}:{1}", r.width / gcd, r.height / gcd);
                resolutionStrings.Add(string.Format("{0} x {1} ({2})", r.width, r.height, ratioString));
                availableResolutions.Add((r.width, r.height));
                // If the array lists the same width and height more than once, the last match sets
                // onIndex.
                if (screenWidth == r.width && screenHeight == r.height)
                {
                    onIndex = i;
                }
            }
            return resolutionStrings;
        }

        private void OnNewUISliderValue(float value)
        {
            onSetUIScale?.Invoke(value);
        }

        private void OnNewResolutionChoice(int index)
        {
            // Relies on the dropdown index lining up with availableResolutions, since both come
            // from the same loop.
            var resolution = availableResolutions[index];
            onSetResolution?.Invoke(resolution.Item1, resolution.Item2);
        }
    }
}

/*
 * The graphics category of the settings: screen size, display mode (a DisplayMode as an int) and
 * the global UI scale. The field names are the keys GraphicsCategoryView reads. Defaults are the
 * screen as it is now and a UI scale of 1.
 */
using System;
using UnityEngine;

namespace Galnefen
{
    [Serializable]
    public class GraphicsSettingsState : SettingsState
    {
        public int resolutionX;
        public int resolutionY;
        public int displayMode;
        public float uiScale = 1f;

        public override void ResetToDefaults()
        {
            resolutionX = Screen.width;
            resolutionY = Screen.height;
            displayMode = (int)PlatformState.GetDisplayMode(Screen.fullScreenMode);
            uiScale = 1f;
        }
    }
}

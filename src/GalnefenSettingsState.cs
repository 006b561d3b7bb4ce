/*
 * The root of the game's settings, which SettingsController holds. Each field is a category that
 * a SettingsCategoryController finds by its categoryKey ("graphics", "gameplay"); resetting the
 * root resets every category.
 */
using System;

namespace Galnefen
{
    [Serializable]
    public class GalnefenSettingsState : SettingsState
    {
        public GraphicsSettingsState graphics = new GraphicsSettingsState();
        public GameplaySettingsState gameplay = new GameplaySettingsState();

        public override void ResetToDefaults()
        {
            graphics.ResetToDefaults();
            gameplay.ResetToDefaults();
        }
    }
}

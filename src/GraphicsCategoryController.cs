/*
 * Handles the graphics settings page. Setup records the live resolution, display mode and
 * interface scale into categoryState, and view events either write a picked resolution into that
 * state or set the global canvas scale at once. ApplyChanges compares the picked resolution and
 * display mode with the saved copy. If any of them differ, it applies them and asks the user to
 * keep them with a 15-second countdown; on a No or a timeout it cancels, reapplies the restored
 * values and returns false. Otherwise the base apply runs.
 */
using UnityEngine;
using System.Threading.Tasks;

namespace Galnefen
{
    // Controller for the "Graphics" category of settings, where the user controls resolution and sizing.
    public class GraphicsCategoryController : SettingsCategoryController
    {
        public string changePromptHeader = "Display Change";
        public string changePromptContent = "Keep new display settings?";

        /// <summary>
        /// The view is cast with as, so this yields null when view holds another
        /// SettingsCategoryView type.
        /// </summary>
        public GraphicsCategoryView graphicsView { get { return view as GraphicsCategoryView; } }

        public override void Setup()
        {
            // Record the current display mode, resolution and UI scale
            categoryState.SetInt(graphicsView.resolutionWidthKey, Screen.width);
            categoryState.SetInt(graphicsView.resolutionHeightKey, Screen.height);
            categoryState.SetInt(graphicsView.displayModeKey, (int)PlatformState.GetDisplayMode(Screen.fullScreenMode));
            categoryState.SetFloat(graphicsView.uiScaleKey, GalnefenCanvas.scaleFactor);
            // Cleared after the live values are written, so recording them does not count as an
            // unsaved user change.
            categoryState.isDirty = false;
            base.Setup();
        }

        protected virtual void OnEnable()
        {
            graphicsView.onSetUIScale += OnSetUIScale;
            graphicsView.onSetResolution += OnSetResolution;
        }

        protected virtual void OnDisable()
        {
            graphicsView.onSetUIScale -= OnSetUIScale;
            graphicsView.onSetResolution -= OnSetResolution;
        }

        protected override void ShowCurrentSettings()
        {
            base.ShowCurrentSettings();
            // Rebuilds the resolution dropdown so its selected entry matches the width and height
            // now held in categoryState.
            graphicsView.ShowSavedResolution();
        }

        // Apply display changes and check if we're keeping them. If we're changing resolution,
        // the new display mode will update UI scaling info, and we can look for screen space changes
        // appropriately.
        public override async Task<bool> ApplyChanges()
        {
            // On platforms that cannot change resolution, the comparison and the prompt are
            // skipped and only the base apply runs.
            if (PlatformState.canChangeResolution)
            {
                // The comparison baseline is rebuilt from the serialized savedState, not taken
                // from categoryState.
                SettingsState oldState = SerializableState.FromJson(savedState, savedType) as SettingsState;

                int oldWidth = oldState.GetInt(graphicsView.resolutionWidthKey);
                int oldHeight = oldState.GetInt(graphicsView.resolutionHeightKey);
                int oldDisplayMode = oldState.GetInt(graphicsView.displayModeKey);

                int newWidth = categoryState.GetInt(graphicsView.resolutionWidthKey);
                int newHeight = categoryState.GetInt(graphicsView.resolutionHeightKey);
                int newDisplayMode = categoryState.GetInt(graphicsView.displayModeKey);

                // A change to any one of width, height or display mode is enough; for example,
                // picking 1280 x 720 while 1920 x 1080 is saved in the same mode triggers the
                // prompt.
                if (newDisplayMode != oldDisplayMode || newWidth != oldWidth || newHeight != oldHeight)
                {
                    ApplyResolutionSettings();

                    var alert = await GalnefenToolbox.I.GetAlertMenu();
                    // The 15-second countdown shows 15 to 0 with a wait after each number, so the
                    // No result arrives after about 16 seconds without input.
                    bool keepSettings = await alert.PromptConfirmTimer(changePromptHeader, changePromptContent, 15);

                    if (!keepSettings)
                    {
                        // Restore the old setting that we had before we were given the chance
                        // to save
                        CancelChanges();
                        // ApplyResolutionSettings reads categoryState, so it runs after
                        // CancelChanges to push whatever values that call leaves there back to the
                        // screen; the base apply is skipped and false is returned.
                        ApplyResolutionSettings();
                        return false;
                    }
                }
            }

            // Finish the rest of the apply; the ancestor implementation will automatically
            // update UI scaling.
            return await base.ApplyChanges();
        }

        private void ApplyResolutionSettings()
        {
            // Apply changes to the screens resolution and display mode
            DisplayMode mode = (DisplayMode)categoryState.GetInt(graphicsView.displayModeKey);
            // The stored display-mode int is cast back to DisplayMode and then turned into Unity's
            // FullScreenMode by PlatformState.
            Screen.SetResolution(categoryState.GetInt(graphicsView.resolutionWidthKey),
                categoryState.GetInt(graphicsView.resolutionHeightKey),
                PlatformState.GetFullScreenMode(mode));
        }

        private void OnSetResolution(int width, int height)
        {
            categoryState.SetInt(graphicsView.resolutionWidthKey, width);
            categoryState.SetInt(graphicsView.resolutionHeightKey, height);
            // Marks the page as changed; the screen itself is not resized until ApplyChanges runs.
            categoryState.isDirty = true;
        }

        private void OnSetUIScale(float value)
        {
            // Takes effect at once, before any apply: the setter raises onScaleFactorChange and
            // each enabled GalnefenCanvas rescales.
            GalnefenCanvas.scaleFactor = value;
        }
    }
}

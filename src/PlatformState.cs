/*
 * Tracks the screen size and which input device the player last used, all in static state.
 * StartListeners hooks Input System state changes so that each device event can move the one "in
 * use" flag to another device, and StopListeners unhooks it. Update polls the screen size to raise
 * onChangeScreenSize, then shows the cursor only while the mouse is in use and keeps the screen
 * awake only while a gamepad is in use. Static helpers map between the project's DisplayMode and
 * Unity's FullScreenMode in both directions.
 */
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.UI;

namespace Galnefen
{
    public static class PlatformState
    {
        private static StringBuilder logStringBuilder = new StringBuilder();

        // Events
        public static System.Action onChangeScreenSize;
        /// <summary>
        /// Raised after every change of primary input, whichever device it switches to.
        /// </summary>
        public static System.Action onChangeTouch;
        public static System.Action onChangeGamepad;
        public static System.Action onChangeMouse;
        public static System.Action onChangePen;

        // Display Values
        private static int oldWidth;
        /// <summary>
        /// Both start at zero, so the first PollDisplay on a screen with a non-zero size raises
        /// onChangeScreenSize once.
        /// </summary>
        private static int oldHeight;

        // Static Values
        public static bool isDesktop { get; private set; }
        public static bool isTablet { get; private set; }
        public static bool supportsQuit { get; private set; }

        /// <summary>
        /// Call StartListeners and StopListeners in pairs: calling StartListeners twice adds
        /// OnInputStateChange twice, so each event would be handled twice.
        /// </summary>
        public static void StartListeners()
        {
            StartInputListeners();
        }

        public static void StopListeners()
        {
            StopInputListeners();
        }

        public static void Update()
        {
            PollDisplay();

            // Until some input is detected all the isUsing flags are false, so the cursor stays
            // hidden.
            UnityEngine.Cursor.visible = isUsingMouse;
            // Any device other than a gamepad puts the operating system's own sleep setting back.
            UnityEngine.Screen.sleepTimeout = isUsingGamepad ? SleepTimeout.NeverSleep : SleepTimeout.SystemSetting;
        }

        /// <summary>
        /// The values are fixed and do not depend on the device. Before this runs all three read
        /// false, and so does canChangeResolution.
        /// </summary>
        public static void InitializeStaticValues()
        {
            isDesktop = true;
            isTablet = false;

            supportsQuit = true;
        }

        /// <summary>
        /// The context test uses Unity object truthiness, so a destroyed object falls back to the
        /// plain call with no link.
        /// </summary>
        static void Log(string text, string tag, Object context = null)
        {
            if (context)
            {
                Debug.Log(text, context);
            }
            else
            {
                Debug.Log(text);
            }
        }

        #region Screen

        /// <summary>
        /// A square screen counts as landscape: at 1080x1080 isLandscape is true and isPortrait is
        /// false, so exactly one of the two is ever true.
        /// </summary>
        public static bool isLandscape
        {
            get { return UnityEngine.Screen.width >= UnityEngine.Screen.height; }
        }

        public static bool isPortrait
        {
            get { return UnityEngine.Screen.height > UnityEngine.Screen.width; }
        }

        /// <summary>
        /// Reads the live Screen.fullScreenMode each time, so a maximized window reports
        /// Fullscreen.
        /// </summary>
        public static DisplayMode displayMode
        {
            get { return GetDisplayMode(Screen.fullScreenMode); }
        }

        public static bool canChangeResolution
        {
            get { return isDesktop; }
        }

        /// <summary>
        /// The event fires before the stored size is updated, and handlers must read the new size
        /// from Screen themselves.
        /// </summary>
        static void PollDisplay()
        {
            if (UnityEngine.Screen.width != oldWidth || UnityEngine.Screen.height != oldHeight)
            {
                onChangeScreenSize?.Invoke();
                oldWidth = UnityEngine.Screen.width;
                oldHeight = UnityEngine.Screen.height;
            }
        }

        /// <summary>
        /// Any value without a case, such as DisplayMode.Unsupported, logs an error and falls back
        /// to exclusive fullscreen.
        /// </summary>
        public static FullScreenMode GetFullScreenMode(DisplayMode displayMode)
        {
            switch (displayMode)
            {
                case DisplayMode.Windowed:
                    return FullScreenMode.Windowed;

                case DisplayMode.Borderless:
                    return FullScreenMode.FullScreenWindow;

                case DisplayMode.Fullscreen:
                    return FullScreenMode.ExclusiveFullScreen;

                default:
                    Debug.LogError("Unsupported DisplayMode");
                    return FullScreenMode.ExclusiveFullScreen;
            }
        }

        /// <summary>
        /// The mapping does not round-trip: MaximizedWindow becomes Fullscreen, and
        /// GetFullScreenMode turns that into ExclusiveFullScreen. Unknown modes log a warning and
        /// give Unsupported.
        /// </summary>
        public static DisplayMode GetDisplayMode(FullScreenMode fullScreenMode)
        {
            switch (fullScreenMode)
            {
                case FullScreenMode.Windowed:
                    return DisplayMode.Windowed;

                case FullScreenMode.FullScreenWindow:
                    return DisplayMode.Borderless;

                case FullScreenMode.MaximizedWindow:
                    return DisplayMode.Fullscreen;

                case FullScreenMode.ExclusiveFullScreen:
                    return DisplayMode.Fullscreen;

                default:
                    Debug.LogWarning("Unsupported FullScreenMode");
                    return DisplayMode.Unsupported;
            }
        }

        #endregion

        #region Inputs

        /// <summary>
        /// The has properties only report that a device of that kind is connected, not that it is
        /// the one in use.
        /// </summary>
        public static bool hasTouch
        {
            get { return Touchscreen.current != null; }
        }

        public static bool hasMouse
        {
            get { return Mouse.current != null; }
        }

        public static bool hasPen
        {
            get { return Pen.current != null; }
        }

        public static bool hasKeyboard
        {
            get { return Keyboard.current != null; }
        }

        public static bool hasGamepad
        {
            get { return Gamepad.current != null; }
        }

        /// <summary>
        /// Set only by the SetPrimaryInputTo methods, so at most one is true at a time.
        /// </summary>
        public static bool isUsingTouch { get; private set; }
        public static bool isUsingMouse { get; private set; }
        public static bool isUsingGamepad { get; private set; }
        public static bool isUsingPen { get; private set; }

        static void StartInputListeners()
        {
            InputState.onChange += OnInputStateChange;
        }
        static void StopInputListeners()
        {
            InputState.onChange -= OnInputStateChange;
        }

        static void OnInputStateChange(InputDevice device, InputEventPtr ptr)
        {
            // Events whose pointer is invalid carry no state to judge, so they are ignored.
            if (!ptr.valid)
            {
                return;
            }

            // A keyboard never becomes primary by itself. When neither mouse nor pen is active, a
            // key press hands control to a connected mouse, or else to a pen. For example, a
            // gamepad player who presses a key with a mouse plugged in switches to mouse and gets
            // the cursor back.
            if (device is Keyboard)
            {
                if (!isUsingMouse && !isUsingPen)
                {
                    if (hasMouse)
                    {
                        SetPrimaryInputToMouse(Mouse.current);
                        return;
                    }
                    else if (hasPen)
                    {
                        SetPrimaryInputToPen(Pen.current);
                        return;
                    }
                }
            }
            else if(device is Mouse)
            {
                // Each of these guards stops a device that is already primary from raising the
                // change event again on every state update.
                if (!isUsingMouse)
                {
                    SetPrimaryInputToMouse(device as Mouse);
                }
            }
            else if(device is Touchscreen)
            {
                if (!isUsingTouch)
                {
                    SetPrimaryInputToTouch(device as Touchscreen);
                }
            }
            else if(device is Gamepad)
            {
                // A gamepad takes over only when a control checked by IsAnyButtonPressed is past
                // its press point, so small stick movements and releases that still change its
                // state do not switch input.
                if(IsAnyButtonPressed(device as Gamepad))
                {
                    if (!isUsingGamepad)
                    {
                        SetPrimaryInputToGamepad(device as Gamepad);
                    }
                }
            }
            else if(device is Pen)
            {
                if(!isUsingPen)
                {
                    SetPrimaryInputToPen(device as Pen);
                }
            }
        }

        /// <summary>
        /// Each SetPrimaryInputTo method sets its own flag, clears the other three, then raises
        /// onChangeTouch.
        /// </summary>
        static void SetPrimaryInputToMouse(Mouse device)
        {
            Debug.Log(string.Format("Switching to mouse: {0}", device));

            isUsingMouse = true;
            isUsingTouch = isUsingGamepad = isUsingPen = false;
            onChangeTouch?.Invoke();
        }

        static void SetPrimaryInputToPen(Pen device)
        {
            Debug.Log(string.Format("Switching to pen: {0}", device));

            isUsingPen = true;
            isUsingMouse = isUsingTouch = isUsingGamepad = false;
            onChangeTouch?.Invoke();
        }

        static void SetPrimaryInputToGamepad(Gamepad device)
        {
            Debug.Log(string.Format("Switching to gamepad: {0}", device));

            isUsingGamepad = true;
            isUsingPen = isUsingMouse = isUsingTouch = false;
            onChangeTouch?.Invoke();
        }

        static void SetPrimaryInputToTouch(Touchscreen device)
        {
            Debug.Log(string.Format("Switching to touchscreen device: {0}", device));

            isUsingTouch = true;
            isUsingGamepad = isUsingMouse = isUsingPen = false;
            onChangeTouch?.Invoke();
        }

        /// <summary>
        /// Stick directions are tested as button controls, so a stick counts only once it is pushed
        /// past the press threshold in any of its four directions.
        /// </summary>
        static bool IsAnyButtonPressed(Gamepad gamepad)
        {
            // Left Stick
            if (gamepad.leftStick.up.isPressed || gamepad.leftStick.down.isPressed || gamepad.leftStick.right.isPressed || gamepad.leftStick.left.isPressed)
            {
                return true;
            }

            // Right Stick
            if (gamepad.rightStick.up.isPressed || gamepad.rightStick.down.isPressed || gamepad.rightStick.right.isPressed || gamepad.rightStick.left.isPressed)
            {
                return true;
            }

            // Left/Right Gatillos
            if (gamepad[GamepadButton.LeftShoulder].isPressed || gamepad[GamepadButton.LeftTrigger].isPressed || gamepad[GamepadButton.RightShoulder].isPressed || gamepad[GamepadButton.RightTrigger].isPressed)
            {
                return true;
            }

            // DPAD
            if (gamepad[GamepadButton.DpadUp].isPressed || gamepad[GamepadButton.DpadDown].isPressed || gamepad[GamepadButton.DpadLeft].isPressed || gamepad[GamepadButton.DpadRight].isPressed)
            {
                return true;
            }

            // Face Button Up/Down
            if (gamepad[GamepadButton.North].isPressed || gamepad[GamepadButton.South].isPressed)
            {
                return true;
            }

            // Face Button Left/Right
            if (gamepad[GamepadButton.West].isPressed || gamepad[GamepadButton.East].isPressed)
            {
                return true;
            }

            // Start/Select
            if (gamepad[GamepadButton.Start].isPressed || gamepad[GamepadButton.Select].isPressed)
            {
                return true;
            }

            // Stick Buttons
            if (gamepad[GamepadButton.LeftStick].isPressed || gamepad[GamepadButton.RightStick].isPressed)
            {
                return true;
            }

            return false;
        }
        #endregion
    }
}

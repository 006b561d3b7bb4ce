/*
 * Shows or hides its own GameObject by checking three groups of flags (platform, input device,
 * screen orientation) against PlatformState and Application. Each group turns every flag set in it
 * into one bool, combines those bools by its own And/Or mode, and the three group results are then
 * ANDed. The check runs on OnEnable, and also whenever PlatformState raises a change event, if
 * input or display flags are set. Subscriptions are made in Awake and removed in OnDestroy, not in
 * OnEnable/OnDisable, so the handler keeps running after the object has been hidden and can show
 * it again.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;

namespace Galnefen
{
    public class ContextuallyActive : MonoBehaviour
    {
        public enum ActivateMode
        {
            ActivateInContext,
            DeactivateInContext
        }

        public enum ConditionMode
        {
            And,
            Or
        }

        [Flags] public enum PlatformContext
        {
            None = 0,
            Desktop = 1 << 0,
            Console = 1 << 1,
            Mobile = 1 << 2,
            Editor = 1 << 3,
            Tablet = 1 << 4,
            SupportsQuit = 1 << 5,
            SupportsResolutionChange = 1 << 6
        };

        [Flags] public enum InputContext
        {
            None = 0,
            KeyboardPresent = 1 << 0,
            ControllerPresent = 1 << 1,
            ControllerActive = 1 << 2,
            MousePresent = 1 << 3,
            MouseActive = 1 << 4,
            PenPresent = 1 << 5,
            PenActive = 1 << 6,
        };

        [Flags]
        public enum DisplayContext
        {
            None = 0,
            IsLandscape = 1 << 0,
            IsPortrait = 1 << 1
        };

        /// <summary>
        /// With ActivateInContext the object is active exactly when Evaluate is true; with
        /// DeactivateInContext it is active exactly when Evaluate is false.
        /// </summary>
        public ActivateMode activeMode;
        public PlatformContext platformContext;
        /// <summary>
        /// A group's condition mode only matters when two or more of its flags are set, because an
        /// empty group counts as true and a single flag is returned as it is.
        /// </summary>
        public ConditionMode platformConditions = ConditionMode.And;
        public InputContext inputContext;
        public ConditionMode inputConditions = ConditionMode.And;
        public DisplayContext displayContext;
        public ConditionMode displayConditions = ConditionMode.And;

        /// <summary>
        /// Decides whether Awake and OnDestroy hook the touch, gamepad, mouse and pen change
        /// events. Platform flags have no event, so they are only re-read when OnEnable runs or
        /// when an input or display event fires.
        /// </summary>
        public bool watchInputState => inputContext != InputContext.None;
        public bool watchDisplayState => displayContext != DisplayContext.None;

        void Awake()
        {
            if (watchInputState)
            {
                PlatformState.onChangeTouch += UpdateActive;
                PlatformState.onChangeGamepad += UpdateActive;
                PlatformState.onChangeMouse += UpdateActive;
                PlatformState.onChangePen += UpdateActive;
            }

            if (watchDisplayState)
            {
                PlatformState.onChangeScreenSize += UpdateActive;
            }
        }

        void OnDestroy()
        {
            // Unsubscribing checks the same properties again, so it matches what Awake subscribed
            // only while inputContext and displayContext stay None, or stay not None, for the
            // object's lifetime.
            if (watchInputState)
            {
                PlatformState.onChangeTouch -= UpdateActive;
                PlatformState.onChangeGamepad -= UpdateActive;
                PlatformState.onChangeMouse -= UpdateActive;
                PlatformState.onChangePen -= UpdateActive;
            }

            if (watchDisplayState)
            {
                PlatformState.onChangeScreenSize -= UpdateActive;
            }
        }

        void OnEnable()
        {
            // Runs each time the object becomes active. If the result is false, SetActive(false)
            // turns the object off again straight away.
            UpdateActive();
        }

        void UpdateActive()
        {
            var result = Evaluate();

            switch (this.activeMode)
            {
                case ActivateMode.ActivateInContext:
                    gameObject.SetActive(result);
                    break;
                case ActivateMode.DeactivateInContext:
                    gameObject.SetActive(!result);
                    break;
            }
        }

        // Evaluate contexts against their conditions
        public bool Evaluate()
        {
            bool platformResult = Evaluate(GetPlatformEvaluations(), this.platformConditions);
            bool inputResult = Evaluate(GetInputEvaluations(), this.inputConditions);
            bool displayResult = Evaluate(GetDisplayEvaluations(), this.displayConditions);

            // A group with no flags gives true. With only Mobile set, for example, the result is
            // simply Application.isMobilePlatform.
            return platformResult && inputResult && displayResult;
        }

        /// <summary>
        /// Example: with Mobile|Tablet set on a device where isTablet is false, the list is [true,
        /// false], so And gives false and Or gives true.
        /// </summary>
        bool Evaluate(List<bool> evaluations, ConditionMode conditionMode)
        {
            // Return true by default
            if (evaluations.Count == 0)
            {
                return true;
            }

            // If we have one condition, only one, return its value
            if (evaluations.Count == 1)
            {
                return evaluations[0];
            }

            // Otherwise return based on our conditions mode
            switch (conditionMode)
            {
                case ConditionMode.And: return evaluations.All(x => x);
                case ConditionMode.Or: return evaluations.Any(x => x);
            }

            // Fail safe
            return true;
        }

        List<bool> GetPlatformEvaluations()
        {
            var evaluations = new List<bool>();

            // Enum.GetValues yields every defined member in declaration order. None is skipped
            // here because HasFlag(None) is true for any value.
            foreach (PlatformContext context in Enum.GetValues(typeof(PlatformContext)).Cast<PlatformContext>())
            {
                // If not active
                if (context == PlatformContext.None)
                    continue;

                // Only single defined members are tested, so a combined inspector value such as
                // Everything becomes one check for each defined flag.
                if (this.platformContext.HasFlag(context))
                    evaluations.Add(EvaluateContext(context));
            }

            return evaluations;
        }

        List<bool> GetInputEvaluations()
        {
            var evaluations = new List<bool>();

            foreach (InputContext context in Enum.GetValues(typeof(InputContext)).Cast<InputContext>())
            {
                // If not active
                if (context == InputContext.None)
                    continue;

                if (this.inputContext.HasFlag(context))
                    evaluations.Add(EvaluateContext(context));
            }

            return evaluations;
        }

        List<bool> GetDisplayEvaluations()
        {
            var evaluations = new List<bool>();

            foreach (DisplayContext context in Enum.GetValues(typeof(DisplayContext)).Cast<DisplayContext>())
            {
                // If not active
                if (context == DisplayContext.None)
                    continue;

                if (this.displayContext.HasFlag(context))
                    evaluations.Add(EvaluateContext(context));
            }

            return evaluations;
        }

        // Evaluates a single context
        bool EvaluateContext(PlatformContext context)
        {
            // Callers pass only single defined members. The default case returns false for any
            // other value.
            switch (context)
            {
                case PlatformContext.Desktop:
                    return PlatformState.isDesktop;
                case PlatformContext.Console:
                    return Application.isConsolePlatform;
                case PlatformContext.Mobile:
                    return Application.isMobilePlatform;
                case PlatformContext.Editor:
                    return Application.isEditor;
                case PlatformContext.Tablet:
                    return PlatformState.isTablet;
                case PlatformContext.SupportsQuit:
                    return PlatformState.supportsQuit;
                case PlatformContext.SupportsResolutionChange:
                    return PlatformState.canChangeResolution;
                default:
                    return false;
            }
        }

        // Evaluates a single context
        bool EvaluateContext(InputContext context)
        {
            switch (context)
            {
                case InputContext.KeyboardPresent:
                    return PlatformState.hasKeyboard;
                case InputContext.ControllerPresent:
                    return PlatformState.hasGamepad;
                case InputContext.ControllerActive:
                    return PlatformState.isUsingGamepad;
                case InputContext.MousePresent:
                    return PlatformState.hasMouse;
                case InputContext.MouseActive:
                    return PlatformState.isUsingMouse;
                case InputContext.PenPresent:
                    return PlatformState.hasPen;
                case InputContext.PenActive:
                    return PlatformState.isUsingPen;
                default:
                    return false;
            }
        }

        // Evaluates a single context
        bool EvaluateContext(DisplayContext context)
        {
            switch (context)
            {
                case DisplayContext.IsLandscape:
                    return PlatformState.isLandscape;
                case DisplayContext.IsPortrait:
                    return PlatformState.isPortrait;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Counts the defined members whose bits are all set in context. None (0) always matches,
        /// so the count starts at -1 to cancel it out. Example: Desktop|Mobile matches None,
        /// Desktop and Mobile, so the result is 3 - 1 = 2.
        /// </summary>
        public static int GetActiveFlagCount<T>(T context) where T : Enum
        {
            int flagHits = -1;

            foreach (T item in Enum.GetValues(typeof(T)).Cast<T>())
            {
                if (context.HasFlag(item))
                    flagHits++;
            }

            return flagHits;
        }
    }
}

/*
 * Fills and controls the alert pop-up. Show localizes the header, content and option labels,
 * spawns one pooled button per option that reports its index through onChoice, and takes focus
 * away from whichever ToggleButtonGroup has it. Hide returns the buttons to the pool and gives
 * focus back. StartTimer shows a one-second countdown and raises onTimerExpire at the end unless
 * the view has started closing, which it learns through OnCloseStart.
 */
using TMPro;
using System;
using UnityEngine;
using Galnefen.Localization;
using System.Threading.Tasks;

namespace Galnefen
{
    public class AlertMenuView : OpenCloseView
    {
        public Action<int> onChoice;
        public Action onTimerExpire;

        public ToggleButtonGroup buttonGroup;
        public PrefabPool buttonPool;
        public TMP_Text headerField;
        public TMP_Text contentField;
        public TMP_Text timerField;

        private ToggleButtonGroup savedGroup;
        /// <summary>
        /// Set by StartTimer and cleared by OnCloseStart; the countdown loop checks it after every
        /// wait.
        /// </summary>
        private bool timerActive;

        public async Task Show(string header, string content, params string[] options)
        {
            headerField.text = await Localizer.GetString(header);
            contentField.text = await Localizer.GetString(content);
            // Hidden here so that the countdown appears only after StartTimer runs.
            timerField?.gameObject.SetActive(false);

            // Clears the buttons left from an earlier alert, so the options are laid out from
            // index 0 each time.
            buttonPool.DespawnAll();
            int index = 0;
            foreach (var option in options)
            {
                // use the index in a scoped variable, so that we don't find our button index getting
                // modified before the event is fired from a input action.
                int saveIndex = index;
                var button = buttonPool.Spawn<ToggleButton>();
                button.GetComponentInChildren<TMP_Text>().text = await Localizer.GetString(option);
                // Assigned with =, which replaces any handler that a reused pooled button still
                // carries from an earlier alert.
                button.onConfirm = delegate () { onChoice?.Invoke(saveIndex); };
                button.isOn = false;
                index++;
            }

            // we need to take control of the focused group in the alert menu, even though it's an popup. This is
            // required because when the popup ends, the focused group needs to be the what it was before, otherwise
            // we'll get weird results and might lose focus or the ability to control the menu.
            savedGroup = null;
            // Repeat until no group holds focus, with an upper bound on the number of attempts.
            int cycles = 0;
            // Each pass stores the focused group and makes it lose focus. savedGroup ends up as
            // the last group found, which is the one Hide refocuses, and the 32-pass cap ends the
            // loop if a group keeps reporting focus.
            while (ToggleButtonGroup.GetFocusedGroup("Default") != null && cycles < 32)
            {
                savedGroup = ToggleButtonGroup.GetFocusedGroup("Default");
                savedGroup.LoseFocus(forceRaiseLoseFocus: true);
                cycles++;
            }
            ToggleButtonGroup.RegisterPendingFocus(buttonGroup, 99999);
        }

        public void Hide()
        {
            buttonPool.DespawnAll();
            buttonGroup.LoseFocus(forceRaiseLoseFocus: true);
            ToggleButtonGroup.UnregisterPendingFocus(buttonGroup);
            // If no group had focus when Show ran, nothing is refocused.
            if (savedGroup != null)
                savedGroup.Focus();
        }

        public async void StartTimer(int seconds)
        {
            timerActive = true;
            timerField.gameObject.SetActive(true);
            // Counts down inclusively: with seconds = 3 it shows 3, 2, 1 and 0 with a one-second
            // wait after each, and fires about four seconds after starting.
            while (seconds >= 0)
            {
                timerField.text = seconds.ToString();
                seconds--;
                // The wait can be interrupted, which throws errors that we need to catch,
                // hence the use of Try/Catch here.
                try { await AsyncUtils.WaitForSeconds(1); }
                catch {}
                // Closing the view clears timerActive through OnCloseStart, so a choice made
                // before the countdown ends stops the loop here without raising onTimerExpire.
                if (!timerActive) return;
            }

            onTimerExpire?.Invoke();
        }

        public override void OnCloseStart()
        {
            // Called from both Close and CloseInstantly, so either way of closing stops the
            // countdown.
            timerActive = false;
        }
    }
}

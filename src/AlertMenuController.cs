/*
 * Drives a pop-up dialog through AlertMenuView. Each Prompt method fills the view with a header,
 * content and buttons, and then GetAlertResult opens the view, waits for a choice index, closes it
 * and hides it. A choice arrives as a button index from the view, as 0 when the view's countdown
 * runs out, or as 0 when the cancel button is pressed during a yes/no or single-button prompt. The
 * static isActive flag is raised when a prompt starts and cleared when its result is returned, so
 * other code can tell that a pop-up is showing.
 */
using System;
using Galnefen.AssetManagement;
using Galnefen.Localization;
using System.Threading.Tasks;

namespace Galnefen
{
    // The Alert Menu Controller facilitates a popup that can be used in other menus to provide alert messages
    // or to question outcomes, such as for Delete operations.
    public class AlertMenuController : AddressableMonoBehaviour
    {
        public AlertMenuView view;
        public string defaultYes = "Yes";
        public string defaultNo = "No";
        public string defaultOk = "Ok";
        // do we have an alert menu open right now? This is useful in order to determine whether
        // a given alert menu needs to be opened, but we also want to check if one is open from
        // another source.
        public static bool isActive { get; private set; }

        /// <summary>
        /// Holds -1 while waiting; any other value ends the wait in GetAlertResult.
        /// </summary>
        private int choiceIndex;
        /// <summary>
        /// True for prompts whose option 0 is a dismissal (the No button, or the only button),
        /// which makes the cancel button pick option 0 in Update.
        /// </summary>
        private bool isConfirmChoice;

        private void OnEnable()
        {
            view.onChoice += OnChoice;
            view.onTimerExpire += OnTimerExpire;
        }

        private void OnDisable()
        {
            view.onChoice -= OnChoice;
            view.onTimerExpire -= OnTimerExpire;
        }

        private void Update()
        {
            // PromptOptions clears isConfirmChoice, so cancel does nothing during a free-choice
            // prompt and the user has to press a button.
            if (isConfirmChoice && GalnefenInput.I.IsCancelButtonDown(view.buttonGroup.navScheme))
            {
                choiceIndex = 0;
            }
        }

        // Presents the user with an alert popup that requires a decision - the user is eventually choosing one
        // option out of potentially many.
        public async Task<int> PromptOptions(string header, string content, params string[] options)
        {
            isActive = true;
            isConfirmChoice = false;
            // The view is filled before GetAlertResult opens it, so the buttons and text are in
            // place when the open animation plays.
            await view.Show(header, content, options);
            return await GetAlertResult();
        }

        // Variant of PromptOption intended for true/false statements
        public async Task<bool> PromptConfirm(string header, string content, string yesOption = null, string noOption = null)
        {
            isActive = true;
            isConfirmChoice = true;
            if (yesOption == null) yesOption = defaultYes;
            if (noOption == null) noOption = defaultNo;
            // No is passed first and Yes second, so Yes is index 1 and the comparison below maps
            // it to true; a No press, a cancel or an error result gives false.
            await view.Show(header, content, noOption, yesOption);
            return await GetAlertResult() == 1;
        }

        // Variant of PromptConfirm with a timeout. Once the timer expires, the alert menu will close itself.
        // When this happens (and the user hasn't interacted), the false case is used.
        public async Task<bool> PromptConfirmTimer(string header, string content, int seconds, string yesOption = null, string noOption = null)
        {
            isActive = true;
            isConfirmChoice = true;
            if (yesOption == null) yesOption = defaultYes;
            if (noOption == null) noOption = defaultNo;
            await view.Show(header, content, noOption, yesOption);
            // The countdown is not awaited and runs alongside the wait. When it expires, the view
            // raises onTimerExpire, which sets choiceIndex to 0, the No option; with 15 seconds it
            // shows 15 down to 0 one second apart and fires after about 16 seconds.
            view.StartTimer(seconds);
            return await GetAlertResult() == 1;
        }

        // Show a popup with the user given some information, but no options to choose from.
        public async Task Prompt(string header, string content, string buttonText = null)
        {
            isActive = true;
            isConfirmChoice = true;
            if (buttonText == null) buttonText = defaultOk;
            await view.Show(header, content, buttonText);
            // The returned index is ignored because the prompt has only one button.
            await GetAlertResult();
        }

        public async Task<int> GetAlertResult()
        {
            try
            {
                // choiceIndex is reset only after Open finishes, so a cancel press or choice made
                // during the open animation is discarded.
                await view.Open();
                choiceIndex = -1;
                await AsyncUtils.WaitUntil(() => choiceIndex != -1, this);
                // Close runs the view's OnCloseStart, so a countdown still running after a button
                // press returns without firing.
                await view.Close();
                // Runs after the close animation; it despawns the buttons and hands focus back to
                // the group that held it before Show.
                view.Hide();
            }
            catch (Exception e) { e.HandleException(); }
            // If anything above throws, the exception is handled and the method still clears
            // isActive and returns whatever choiceIndex holds, which can be -1; the confirm
            // prompts then read that as false.
            isActive = false;
            return choiceIndex;
        }

        private void OnChoice(int index)
        {
            choiceIndex = index;
        }

        private void OnTimerExpire()
        {
            choiceIndex = 0;
        }
    }
}

/*
 * Runs open and close transitions through an Animator that has an Open bool and a ManualTime
 * float, and tracks progress in viewState. Open and Close set the animator, then wait until either
 * an animation event calls Signal_OnAnimationComplete or another call changes the state; they
 * finish only if the signal arrived while the view was still in that transition. OpenInstantly and
 * CloseInstantly set ManualTime to 1 and finish at once. Disabling mid-transition records the end
 * state, and the next enable replays it instantly; subclasses hook into the four virtual start and
 * finish methods.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace Galnefen
{
    // Base logic for performing open/close visual transitions.
    // 
    // You could implement an entire object's animation logic around OpenCloseViews; you just look for the state 
    // of the transition at any given moment.
    [RequireComponent(typeof(Animator))]
    public class OpenCloseView : MonoBehaviour
    {
        // when open, the view will reactivate its object if it has been deactivated
        public bool activateOnOpen;

        // When close, the view will deactivate its objecet when closed
        public bool deactivateOnClose;

        // set when the animation signals that the current transition has completed.
        private bool receivedSignal;

        // The states a view passes through while opening and closing.
        public enum ViewState { None, Opening, Open, Closing, Closed }

        // Get the current animation state of the view. A view can be in the middle of a transition or
        // be completely open or closed at any given moment.
        public ViewState viewState { get; private set; }

        // Returns the animator that controls the opening and closing of the view.
        public Animator animator { get; private set; }

        // returns the first frame on which we opened, since we might open at any time.
        public int openedOnFrame { get; private set; }

        /// <summary>
        /// Set around the activation in Open and OpenInstantly, so the OnEnable that the activation
        /// triggers does not replay the old state.
        /// </summary>
        private bool skipEnableActions;

        public bool isOpening { get { return viewState == ViewState.Opening; } }
        public bool isClosing { get { return viewState == ViewState.Closing; } }
        public bool isAnimating { get { return isOpening || isClosing; } }
        public bool isOpen { get { return viewState == ViewState.Open; } }
        public bool isClosed { get { return viewState == ViewState.Closed; } }

        /// <summary>
        /// Parameter names that the Animator controller has to define: Open as a bool and
        /// ManualTime as a float.
        /// </summary>
        private static readonly int OpenHash = Animator.StringToHash("Open");
        private static readonly int ManualTimeHash = Animator.StringToHash("ManualTime");

        protected virtual void Awake()
        {
            animator = GetComponent<Animator>();
        }

        protected virtual void OnEnable()
        {
            // We could of implemented this just by starting a coroutine, but the animator
            // gets confused depending on the state of the coroutine after deactivation.
            if (skipEnableActions) return;

            // A view still in None has never opened or closed and is left alone; Open and Closed
            // are replayed instantly so the animator shows the recorded end state again after
            // reactivation.
            switch (viewState)
            {
                case ViewState.Open: OpenInstantly(); break;
                case ViewState.Closed: CloseInstantly(); break;
            }
        }

        protected virtual void OnDisable()
        {
            switch (viewState)
            {
                // Jumps to the end state without calling the finish hooks or setting
                // openedOnFrame. The awaiting Open or Close sees the state change, stops waiting
                // and skips its finish step, and the next OnEnable runs the instant version, which
                // calls both hooks.
                case ViewState.Opening: viewState = ViewState.Open; break;
                case ViewState.Closing: viewState = ViewState.Closed; break;
            }
        }

        // Perform transition to open the view. The returned task can either be awaited for async work
        // or ignored, if the transition should be done while game logic is still performing.
        public async Task Open()
        {
            if (isOpen) return;

            // No need to have more than one task awaiting... just wait until we're open
            if (isOpening)
            {
                await WaitUntilOpen();
                return;
            }

            // OnOpenStart runs before the object is activated, so it can still find the object
            // inactive.
            OnOpenStart();

            if (activateOnOpen)
            {
                skipEnableActions = true;
                gameObject.SetActive(true);
                skipEnableActions = false;
            }

            viewState = ViewState.Opening;
            animator.SetBool(OpenHash, true);
            animator.SetFloat(ManualTimeHash, 0);

            // Cleared after the animator is set and right before the wait, so only a signal that
            // arrives from this point on ends this transition.
            receivedSignal = false;
            await WaitUntilOpen();

            // If Close or OnDisable changed the state in the meantime, the wait ended without the
            // signal or with a different state, and the open is not finished here.
            if (isOpening && receivedSignal)
            {
                viewState = ViewState.Open;
                openedOnFrame = Time.frameCount;
                OnOpenFinish();
            }
        }

        // Perform transition close the view;. 
        public async Task Close()
        {
            if (isClosed) return;

            // A second Close while one is running just waits for the first one.
            if (isClosing)
            {
                await WaitUntilClosed();
                return;
            }

            // OnCloseStart runs before the state changes, while isOpen or isOpening may still be
            // true.
            OnCloseStart();
            viewState = ViewState.Closing;
            animator.SetBool(OpenHash, false);
            animator.SetFloat(ManualTimeHash, 0);

            receivedSignal = false;
            await WaitUntilClosed();
            // The finish steps, deactivation included, run only when an Open or a disable did not
            // interrupt this close.
            if (isClosing && receivedSignal)
            {
                viewState = ViewState.Closed;
                OnCloseFinish();

                if (deactivateOnClose)
                {
                    // viewState is already Closed when the object is deactivated, so OnDisable
                    // finds no transition to settle.
                    gameObject.SetActive(false);
                }
            }
        }

        public async Task WaitUntilOpen()
        {
            if (!isOpening) return;
            try
            {
                // Ends on the animation signal or on any state change away from Opening, such as
                // Close starting or OnDisable running.
                await AsyncUtils.WaitUntil(() => receivedSignal || !isOpening);
            }
            catch (System.Exception e)
            {
                e.HandleException();
            }
        }

        public async Task WaitUntilClosed()
        {
            if (!isClosing) return;
            try
            {
                await AsyncUtils.WaitUntil(() => receivedSignal || !isClosing);
            }
            catch (System.Exception e)
            {
                e.HandleException();
            }
        }

        public void OpenInstantly()
        {
            // Used to draw the view in its open state, without transitioning.
            OnOpenStart();

            animator.SetBool(OpenHash, true);
            // Uses ManualTime 1 where the animated Open uses 0, and sets the state without waiting
            // for a signal.
            animator.SetFloat(ManualTimeHash, 1);
            openedOnFrame = Time.frameCount;
            viewState = ViewState.Open;

            if (activateOnOpen)
            {
                skipEnableActions = true;
                gameObject.SetActive(true);
                skipEnableActions = false;
            }

            OnOpenFinish();
        }

        public void CloseInstantly()
        {
            OnCloseStart();
            animator.SetBool(OpenHash, false);
            animator.SetFloat(ManualTimeHash, 1);
            viewState = ViewState.Closed;

            // Here deactivation comes before OnCloseFinish, whereas in Close it comes after.
            if (deactivateOnClose)
            {
                gameObject.SetActive(false);
            }

            OnCloseFinish();
        }

        public virtual void OnOpenStart() { }
        public virtual void OnOpenFinish() { } 
        public virtual void OnCloseStart() { }
        public virtual void OnCloseFinish() { }

        // This is called from the animation- if the animation isn't complete, we suspend
        // the transition.
        public void Signal_OnAnimationComplete()
        {
            // Only sets the flag; the awaiting Open or Close checks it and completes the
            // transition on a later frame.
            receivedSignal = true;
        }
    }
}

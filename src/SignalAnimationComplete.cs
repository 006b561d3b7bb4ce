/*
 * Attached to an Animator state, it calls SendMessage with the name in signal on the animator's
 * GameObject once per entry into the state, when normalizedTime reaches 1. The check runs on every
 * update and again on exit. Because signaled is reset only on enter, a looping state whose
 * normalizedTime keeps climbing past 1 signals once per entry, not once per loop.
 */
using UnityEngine;

namespace Galnefen
{
    public class SignalAnimationComplete : StateMachineBehaviour
    {
        public string signal = "Signal_OnAnimationComplete";
        public SendMessageOptions sendOptions;

        bool signaled;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // On enter, we're not done!
            signaled = false;
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Once we hit marker, send message.
            if (!signaled && stateInfo.normalizedTime >= 1f)
            {
                Signal(animator, layerIndex);
            }
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Catches a state that is left after reaching its end without any update having seen
            // normalizedTime at 1 or above.
            if (!signaled && stateInfo.normalizedTime >= 1f)
            {
                Signal(animator, layerIndex);
            }
        }

        void Signal(Animator animator, int layerIndex)
        {
            // With RequireReceiver, the default, the call logs an error if no component has that
            // method.
            animator.gameObject.SendMessage(signal, sendOptions);
            signaled = true;
        }
    }
}

// Stand-in of Unity (input system: PlayerInput): not the real engine; only what src/ uses.

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Enables all of its asset's actions while the component is enabled and active (as if
    /// they were all in the default action map), and disables them in OnDisable.
    /// </summary>
    public class PlayerInput : MonoBehaviour
    {
        InputActionAsset actionsAsset;

        public InputActionAsset actions
        {
            get => actionsAsset;
            set
            {
                if (ReferenceEquals(actionsAsset, value)) return;
                if (on) actionsAsset?.Disable();
                actionsAsset = value;
                if (on) actionsAsset?.Enable();
            }
        }

        void OnEnable() => actionsAsset?.Enable();

        void OnDisable() => actionsAsset?.Disable();
    }
}

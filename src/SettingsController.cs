/*
 * Holds a single settings object that survives scene loads, and defines the abstract base that
 * concrete settings types extend with their own reset to defaults.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

using Galnefen.AssetManagement;

namespace Galnefen
{
    [System.Serializable]
    public abstract class SettingsState : SerializableState
    {
        /// <summary>
        /// Each concrete settings type decides here what its default values are.
        /// </summary>
        public abstract void ResetToDefaults();
    }

    public class SettingsController : AddressableMonoBehaviour
    {
        public static SettingsController I;
        public SettingsState state { get; set; }

        /// <summary>
        /// Only the first instance is kept and made persistent across scene loads, and any later
        /// copy destroys its own GameObject.
        /// </summary>
        private void Awake()
        {
            if (I != null)
            {
                Destroy(gameObject);
            }
            else
            {
                I = this;
                DontDestroyOnLoad(gameObject);
                state = new GalnefenSettingsState();
                state.ResetToDefaults();
            }
        }
    }
}

/*
 * Names the group that receives focus in each direction when navigation leaves a group.
 */
using UnityEngine;

namespace Galnefen
{
    [System.Serializable]
    public class ToggleButtonGroupNavigation
    {
        public ToggleButtonGroup selectOnUp;
        public ToggleButtonGroup selectOnDown;
        public ToggleButtonGroup selectOnLeft;
        public ToggleButtonGroup selectOnRight;
    }
}

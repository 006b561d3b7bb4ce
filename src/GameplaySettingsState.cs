/*
 * The gameplay category of the settings: a difficulty picked from a list (0 easy, 1 normal,
 * 2 hard) and a text speed multiplier. Defaults are normal difficulty at speed 1.
 */
using System;

namespace Galnefen
{
    [Serializable]
    public class GameplaySettingsState : SettingsState
    {
        public int difficulty = 1;
        public float textSpeed = 1f;

        public override void ResetToDefaults()
        {
            difficulty = 1;
            textSpeed = 1f;
        }
    }
}

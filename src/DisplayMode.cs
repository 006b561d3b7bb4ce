/*
 * The game's own display modes, which PlatformState maps to and from Unity's FullScreenMode.
 * Settings store them as ints, so the order is part of the saved data.
 */
namespace Galnefen
{
    public enum DisplayMode
    {
        Windowed,
        Borderless,
        Fullscreen,
        Unsupported,
    }
}

/*
 * The social links the main menu can open.
 */
namespace Galnefen
{
    public enum SocialLink
    {
        Twitter,
        Discord,
    }
}

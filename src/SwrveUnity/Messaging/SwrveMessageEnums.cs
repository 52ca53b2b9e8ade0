/*
 * Message orientation options and button action kinds: install, dismiss or custom.
 */
namespace SwrveUnity.Messaging
{
    public enum SwrveOrientation
    {
        Portrait,
        Landscape,
        Both
    }

    public enum SwrveActionType
    {
        Install,
        Dismiss,
        Custom
    }
}

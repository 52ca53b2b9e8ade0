/*
 * Login status values, including logged in on another device, and banned.
 */
namespace Dalvodor.Siege.Game
{
    public enum LoginState
    {
        NotLoggedIn,
        InLoginProcess,
        LoggedIn,
        LoggedInDifferentDevice,
        Banned
    }
}

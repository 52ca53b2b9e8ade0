/*
 * Per-request error policy: ignore, restart, timeout retry, both, or clan chat retry.
 */
namespace Dalvodor.Siege.Game
{
    public enum WebRequestErrorHandling
    {
        FireAndForget,
        ErrorRestart,
        TimeoutRetry,
        TimeoutRetryErrorRestart,
        ClanChatRetry
    }
}

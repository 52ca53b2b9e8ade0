/*
 * Error class for a web request: none, network, or an application error found in the header or
 * body.
 */
namespace SwrveUnity.Helpers
{
    public enum WwwDeducedError
    {
        NoError,
        NetworkError,
        ApplicationErrorHeader,
        ApplicationErrorBody
    }
}

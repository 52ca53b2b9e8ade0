/*
 * Version check results: up to date, optional or required update, client ahead, or passcode or
 * string errors.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public enum VersionCeckStatus
    {
        OKAY,
        CAN_UPDATE,
        MUST_UPDATE,
        VERSION_AHEAD,
        PASSCODE_FAIL,
        ERROR_CONFIG_STRINGS,
        ERROR_CLIENT_STRING
    }
}

/*
 * Why a battle ended: normal completion, lost connection or bad state.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public enum BattleCompletedReason
    {
        GameComplete,
        LostConnection,
        BadState
    }
}
